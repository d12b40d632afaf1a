/*
 * Builds editable discount and incentive rows for a set of vehicles and writes the edits back on
 * OK. The constructor keeps the given vehicles in Vehicle and turns each one into a row that
 * carries the price chosen by lSchemaId and lDate. OK stays disabled until every row's
 * iValidVehicle is 3. ExecuteOKCommand then matches each vehicle to its row by UID, copies the
 * discount and incentive back, and calls OKAction.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    public class SelrozoNAValueAnalysis_Discount_IncentivesViewModel : ViewBaseModel<SelrozoNAValueAnalysis_Discount_IncentivesViewModel>
    {
        public SelrozoNAValueAnalysis_Discount_IncentivesViewModel(BindingList<SelrozoNAValueAnalysisVehicleDetails> vehicle, int lSchemaId, int lDate)
        {
            Vehicle = vehicle != null ? new BindingList<SelrozoNAValueAnalysisVehicleDetails>(vehicle) : new BindingList<SelrozoNAValueAnalysisVehicleDetails>();
            VehiclesList = new BindingList<SelrozoNADiscountVehicleDetails>();

            foreach (SelrozoNAValueAnalysisVehicleDetails v in vehicle)
            {
                // Each row is built from the original vehicle at this point, so later edits affect
                // only the row until OK copies them back.
                VehiclesList.Add(new SelrozoNADiscountVehicleDetails(v.SDiscount, v.SIncentive, v.SUID, v.SMake, v.SModel, v.SVersionName, v.PriceValue(lSchemaId, lDate)));
            }
        }

        public BindingList<SelrozoNAValueAnalysisVehicleDetails> Vehicle { get; set; }

        /// <summary>
        /// Contains the Parent handle
        /// </summary>
        private IntPtr Parent { get; set; }

        public BindingList<SelrozoNADiscountVehicleDetails> VehiclesList { get; set; }

        public override bool CanExecuteOkCommand(object parameter)
        {
            foreach (SelrozoNADiscountVehicleDetails v in VehiclesList)
            {
                // One row with any other value is enough to disable OK, while an empty list
                // enables it.
                if (v.iValidVehicle != 3)
                {
                    return false;
                }
            }
            return true;
        }
        public override void ExecuteOKCommand(object parameter)
        {
            foreach (SelrozoNAValueAnalysisVehicleDetails item in Vehicle)
            {
                // Both lookups match the vehicle's SUID against the row UIDs and take the first
                // hit, so duplicate UIDs all read from the same row.
                item.SDiscount = VehiclesList.Where(v => v.UID == item.SUID).FirstOrDefault().SDiscount;
                item.SIncentive = VehiclesList.Where(v => v.UID == item.SUID).FirstOrDefault().SIncentive;
            }
            if (this.OKAction != null)
            {
                this.OKAction();
            }
        }
    }
}
