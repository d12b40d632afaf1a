/*
 * Holds the settings and binding lists of vehicles and vehicle headers for a gap chart dialog;
 * null arguments become an empty settings object or empty lists, so bindings never see null, and
 * OK is always enabled.
 */
using System;
using System.ComponentModel;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Commands;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Custom.UI
{
    public class MelvirixGapChartViewModel : ViewBaseModel<MelvirixGapChartViewModel>
    {
        public BindingList<MelvirixGapChartVehicleDetails> VehicleDetails { get; set; }
        public BindingList<MelvirixGapChartVehicleHeader> VehicleHeadersListAux { get; set; }
        public MelvirixGapChartSettings Settings { get; set; }

        public MelvirixGapChartViewModel(IntPtr parent, MelvirixGapChartVehicleDetails[] vehicles, MelvirixGapChartVehicleHeader[] vehicleheaders, MelvirixGapChartSettings settings)
        {
            this.Settings = settings ?? new MelvirixGapChartSettings();
            this.VehicleDetails = (vehicles != null) ? new BindingList<MelvirixGapChartVehicleDetails>(vehicles) : new BindingList<MelvirixGapChartVehicleDetails>();
            VehicleHeadersListAux = (vehicleheaders != null) ? new BindingList<MelvirixGapChartVehicleHeader>(vehicleheaders) : new BindingList<MelvirixGapChartVehicleHeader>();
        }

        public override bool CanExecuteOkCommand(object parameter)
        {
            return true;
        }
    }
}
