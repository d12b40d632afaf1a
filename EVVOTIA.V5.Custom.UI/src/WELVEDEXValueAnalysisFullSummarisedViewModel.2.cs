/*
 * Wraps a summarised value analysis dialog's inputs: settings, the translation array and binding
 * lists of vehicles, queries and headers, with null arguments replaced by empty values. OK is
 * enabled only when there is at least one translation and none of the selected ones has a null
 * UID.
 */
using System;
using System.ComponentModel;
using System.Linq;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Settings, translations and the vehicle, query and header lists are stored.
    /// </summary>
    public class WELVEDEXValueAnalysisFullSummarisedViewModel : ViewBaseModel<WELVEDEXValueAnalysisFullSummarisedViewModel>
    {
        public WELVEDEXValueAnalysisFullSummarisedSettings Settings { get; set; }
        public WELVEDEXValueAnalysisFullSummarisedTranslation[] Translation { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails> VehicleDetails { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedQuery> QueryRow { get; set; }
        public BindingList<WELVEDEXValueAnalysisFullSummarisedHeader> HeaderRow { get; set; }

        // Initialise parameter(s)
        public WELVEDEXValueAnalysisFullSummarisedViewModel(IntPtr parent, WELVEDEXValueAnalysisFullSummarisedSettings settings, WELVEDEXValueAnalysisFullSummarisedVehicleDetails[] vehicle, WELVEDEXValueAnalysisFullSummarisedQuery[] query, WELVEDEXValueAnalysisFullSummarisedHeader[] header, WELVEDEXValueAnalysisFullSummarisedTranslation[] translation, string[] sUIDs)
        {
            this.Settings = settings ?? new WELVEDEXValueAnalysisFullSummarisedSettings();
            // The array itself is kept, so the Show method reading Translation after the dialog
            // sees any edits made to it.
            Translation = (translation != null) ? translation : new WELVEDEXValueAnalysisFullSummarisedTranslation[0];
            // ToList copies into a new list, so adding or removing rows in the dialog leaves the
            // caller's arrays unchanged.
            VehicleDetails = new BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails>((vehicle ?? new WELVEDEXValueAnalysisFullSummarisedVehicleDetails[0]).ToList());
            QueryRow = new BindingList<WELVEDEXValueAnalysisFullSummarisedQuery>((query ?? new WELVEDEXValueAnalysisFullSummarisedQuery[0]).ToList());
            HeaderRow = new BindingList<WELVEDEXValueAnalysisFullSummarisedHeader>((header ?? new WELVEDEXValueAnalysisFullSummarisedHeader[0]).ToList());
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            // Example: translations [selected, UID "7"] and [unselected, UID null] enable OK;
            // selecting the second disables it.
            return Translation.Count() > 0 && Translation.Where(p => p.bSelected == true && p.UID == null).ToList().Count == 0;
        }
    }
}
