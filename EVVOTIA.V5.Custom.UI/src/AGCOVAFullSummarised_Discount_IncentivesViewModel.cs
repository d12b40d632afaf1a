/*
 * Lets the user edit each vehicle's discount and incentive, and writes the edits back only when OK
 * is pressed. The constructor builds one editable row per vehicle from its discount, incentive,
 * UID, make, model, version and the price for the given price type. The OK command is enabled only
 * when every row reports iValidVehicle 3. Running it copies each row's discount and incentive onto
 * the vehicle with the same UID, then calls OKAction.
 */
using System;
using System.Linq;
using System.ComponentModel;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Custom.UI
{
    public class AGCOVAFullSummarised_Discount_IncentivesViewModel : ViewBaseModel<AGCOVAFullSummarised_Discount_IncentivesViewModel>
    {
        public AGCOVAFullSummarised_Discount_IncentivesViewModel(BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails> vehicle, string sPriceType)
            : base()
        {
            // A null list becomes an empty one, so VehiclesList stays empty and
            // CanExecuteOkCommand returns true at once.
            this.Vehicle = vehicle != null ? new BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails>(vehicle) : new BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails>();
            this.VehiclesList = new BindingList<WELVEDEXDiscountVehicleDetails>();
            foreach (WELVEDEXValueAnalysisFullSummarisedVehicleDetails lObj in this.Vehicle)
            {
                // PriceValue(sPriceType) selects which of the vehicle's prices the row shows.
                VehiclesList.Add(new WELVEDEXDiscountVehicleDetails(lObj.SDiscount, lObj.SIncentive, lObj.SUID, lObj.SMake, lObj.SModel, lObj.SVersionName, lObj.PriceValue(sPriceType)));
            }
        }

        public BindingList<WELVEDEXValueAnalysisFullSummarisedVehicleDetails> Vehicle { get; set; }

        private IntPtr Parent { get; set; }

        public BindingList<WELVEDEXDiscountVehicleDetails> VehiclesList { get; set; }



        public override bool CanExecuteOkCommand(object parameter)
        {
            foreach (WELVEDEXDiscountVehicleDetails lDetails in VehiclesList)
            {
                if (lDetails.iValidVehicle != 3)
                    return false;
            }
            return true;
        }

        public override void ExecuteOKCommand(object parameter)
        {
            foreach (WELVEDEXValueAnalysisFullSummarisedVehicleDetails lDetails in Vehicle)
            {
                // Rows are matched to vehicles by UID rather than by position; each lookup takes
                // the first row whose UID equals the vehicle's SUID.
                lDetails.SDiscount = VehiclesList.Where(v => v.UID == lDetails.SUID).FirstOrDefault().SDiscount;
                lDetails.SIncentive= VehiclesList.Where(v => v.UID == lDetails.SUID).FirstOrDefault().SIncentive;
            }
            
            if (OKAction != null)
                OKAction();
        }

    }
}
