/*
 * Contract for the general page model. Most choices are a List of strings with a Selected string
 * beside it, and currencies come as a string-to-string Dictionary. The price flags, BuildSupport
 * and IncludeOptionsIncentives are booleans, and DatabaseOutOfDateDays is an int. Only IsEnabled
 * is read-only.
 */
using System.Collections.Generic;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The general page: languages, database, date and price formats, currency, query defaults and prices.
    /// </summary>
    public interface IGeneralSettings : ISettingsBase
    {
        List<string> AvailableDBLanguages { get; set; }
        List<string> AvailableDBdescriptions { get; set; }
        List<string> AvailableDBs { get; set; }
        List<string> AvailableDateFormats { get; set; }
        List<string> AvailablePriceFormats { get; set; }
        List<string> AvailableUILanguages { get; set; }
        bool BuildSupport { get; set; }
        Dictionary<string, string> Currencies { get; set; }
        int DatabaseOutOfDateDays { get; set; }
        bool IncludeOptionsIncentives { get; set; }
        bool IsEnabled { get; }
        /// <summary>
        /// QueryDefaults is the Replace or Append enum declared in OutputEnums.
        /// </summary>
        QueryDefaults QueryDefaults { get; set; }
        string SelectedCurrency { get; set; }
        string SelectedDB { get; set; }
        string SelectedDateFormat { get; set; }
        string SelectedOutputLanguage { get; set; }
        string SelectedPriceFormat { get; set; }
        string SelectedV5ShouldWorkInLanguage { get; set; }
        bool ShowBasePrice { get; set; }
        bool ShowMsrp { get; set; }
        bool ShowWholesalePrice { get; set; }
    }
}
