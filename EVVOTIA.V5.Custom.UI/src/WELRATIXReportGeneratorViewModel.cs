/*
 * Carries the country price types, registration types and settings for a report generator dialog,
 * with null arrays replaced by empty ones and null settings by a new object. Because of that
 * replacement, a null or empty registration list leaves OK disabled, as Any finds nothing.
 */
using System.Linq;
using System.Windows;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class WELRATIXReportGeneratorViewModel : ViewBaseModel<WELRATIXReportGeneratorViewModel>
    {
        public WELRATIXReportGeneratorCountryPriceType[] PACountries { get; set; }
        public WELRATIXReportGeneratorRegistrationType[] PARegistrationTypes { get; set; }
        public WELRATIXReportGeneratorSettings Settings { get; set; }

        public WELRATIXReportGeneratorViewModel(WELRATIXReportGeneratorCountryPriceType[] pacountries, WELRATIXReportGeneratorRegistrationType[] paregistrationtypes, WELRATIXReportGeneratorSettings settings)
        {
            this.PACountries = pacountries ?? new WELRATIXReportGeneratorCountryPriceType[0];
            this.PARegistrationTypes = paregistrationtypes ?? new WELRATIXReportGeneratorRegistrationType[0];
            this.Settings = settings ?? new WELRATIXReportGeneratorSettings();
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // OK needs at least one registration type to be chosen.
            return PARegistrationTypes.Any(p => p.bSelected);
        }
    }
}
