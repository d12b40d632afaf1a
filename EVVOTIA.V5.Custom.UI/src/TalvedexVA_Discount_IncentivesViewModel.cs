using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Edits discounts and incentives on a copy of each vehicle's details. The values are written
    /// back to the vehicles only on OK.
    /// </summary>
    public class TalvedexVA_Discount_IncentivesViewModel : ViewBaseModel<TalvedexVA_Discount_IncentivesViewModel>
    {
        #region Properties
        public BindingList<TalvedexValueAnalysisVehicleDetails> Vehicle { get; set; }

        private IntPtr Parent { get; set; }

        public BindingList<DiscountVehicleDetails> VehiclesList { get; set; }
        #endregion

        #region Constructors
        public TalvedexVA_Discount_IncentivesViewModel(BindingList<TalvedexValueAnalysisVehicleDetails> vehicle, string sPriceType)
        {
            // Copies the references into a new list, so the caller's list is not changed. A null
            // vehicle list becomes empty.
            this.Vehicle = vehicle != null ? new BindingList<TalvedexValueAnalysisVehicleDetails>(vehicle) : new BindingList<TalvedexValueAnalysisVehicleDetails>();
            VehiclesList = new BindingList<DiscountVehicleDetails>();

            foreach (var oVeh in this.Vehicle)
            {
                // sPriceType chooses which price each row shows next to its discount and
                // incentive.
                VehiclesList.Add(new DiscountVehicleDetails(oVeh.SDiscount, oVeh.SIncentive, oVeh.SUID, oVeh.SMake, oVeh.SModel, oVeh.SVersionName, oVeh.PriceValue(sPriceType)));
            }
        }
        #endregion

        /// <summary>
        /// Checks whether all vehicles are valid so that the OK button can be pressed.
        /// </summary>
        /// <param name="parameter"></param>
        public override bool CanExecuteOkCommand(object parameter)
        {
            foreach (var item in VehiclesList)
            {
                // OK stays disabled until every row has a valid discount and incentive (3). An
                // empty list allows OK.
                if (item.iValidVehicle != 3)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Executed when OK button is pressed; copies the edited discounts and incentives back to the vehicles.
        /// </summary>
        /// <param name="parameter"></param>
        public override void ExecuteOKCommand(object parameter)
        {
            foreach (TalvedexValueAnalysisVehicleDetails oVeh in Vehicle)
            {
                // Rows are matched to vehicles by UID. If UIDs repeat, the first row wins; a
                // missing row would throw here.
                oVeh.SDiscount = VehiclesList.Where(v => v.UID == oVeh.SUID).FirstOrDefault().SDiscount;
                oVeh.SIncentive = VehiclesList.Where(v => v.UID == oVeh.SUID).FirstOrDefault().SIncentive;
            }

            if(OKAction != null)
            {
                OKAction();
            }
        }
    }
}
