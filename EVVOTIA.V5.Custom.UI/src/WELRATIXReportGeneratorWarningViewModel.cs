/*
 * Gives a warning dialog's view model a bindable list of report schemas built from an array. The
 * parameterless constructor leaves paSchemas null until it is assigned.
 */
using System.Linq;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.ComponentModel;

namespace EVVOTIA.V5.Custom.UI
{
    public class WELRATIXReportGeneratorWarningViewModel : ViewBaseModel<WELRATIXReportGeneratorWarningViewModel>
    {
        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="paschemas"></param>
        public WELRATIXReportGeneratorWarningViewModel(WELRATIXReportGeneratorSchemas[] paschemas)
        {
            // ToList copies the array's elements into a new list that the BindingList wraps. A
            // null array makes ToList throw ArgumentNullException.
            paSchemas = new BindingList<WELRATIXReportGeneratorSchemas>(paschemas.ToList());
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public WELRATIXReportGeneratorWarningViewModel()
        {
        }

        /// <summary>
        /// PA Schemas property
        /// </summary>
        public BindingList<WELRATIXReportGeneratorSchemas> paSchemas { get; set; }
    }
}
