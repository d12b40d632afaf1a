/*
 * Lets the user edit discount and incentive values for a set of vehicles and writes them back on
 * OK. The constructor turns each vehicle into an edit row keyed by its UID, carrying the price for
 * the given price type. OK is enabled only when every row reports a valid state. On OK, the edited
 * values are copied back to the vehicles by UID, and then OKAction is called.
 */
using System;
using System.Linq;
using System.ComponentModel;

using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    public class BMWFSVAA_Discount_IncentivesViewModel : ViewBaseModel<BMWFSVAA_Discount_IncentivesViewModel>
    {

        public BMWFSVAA_Discount_IncentivesViewModel(BindingList<BMWFSVAAVehicleDetails> vehicle, string sPriceType)
        {

            // A null argument gives an empty list. Otherwise the list holds the caller's vehicle
            // objects, so the write-back on OK changes them.
            Vehicle = vehicle != null ? new BindingList<BMWFSVAAVehicleDetails>(vehicle) : new BindingList<BMWFSVAAVehicleDetails>();

            VehiclesList = new BindingList<BMWFSVAADiscountVehicleDetails>();

            foreach (var v in Vehicle)
            {
                VehiclesList.Add(new BMWFSVAADiscountVehicleDetails(v.SDiscount, v.SIncentive, v.SUID, v.SMake, v.SModel, v.SVersionName, v.PriceValue(sPriceType)));
            }
        }

        #region public properties

        public BindingList<BMWFSVAAVehicleDetails> Vehicle { get; set; }

        private IntPtr Parent { get; set; }
        public BindingList<BMWFSVAADiscountVehicleDetails> VehiclesList { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// All discounts/incentives have to be valid in order to save the results and close the windows
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override bool CanExecuteOkCommand(object parameter)
        {
            foreach (BMWFSVAADiscountVehicleDetails v in VehiclesList)
            {
                // Any row whose iValidVehicle is not 3 disables OK; an empty list enables it.
                if (v.iValidVehicle != 3)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// If all discounts/incentives are valid, save results
        /// </summary>
        /// <param name="parameter"></param>
        public override void ExecuteOKCommand(object parameter)
        {
            foreach (BMWFSVAAVehicleDetails v in Vehicle)
            {
                // Takes the values from the first row whose UID equals the vehicle's SUID.
                v.SDiscount = VehiclesList.Where(v1 => v1.UID == v.SUID).Where(v1 => v1.UID == v.SUID).FirstOrDefault().SDiscount;
                v.SIncentive = VehiclesList.Where(v1 => v1.UID == v.SUID).Where(v1 => v1.UID == v.SUID).FirstOrDefault().SIncentive;
            }

            // Called only after every vehicle has been updated.
            if (OKAction != null)
            {
                OKAction();
            }
        }

        #endregion
    }
}
