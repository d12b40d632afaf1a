using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The licence page: licence number, licensed databases and their dates, extra access.
    /// </summary>
    public interface ILicenceSettings : ISettingsBase
    {
        BindingList<LicenceDBAccessDate> DatabaseAccessInfo { get; set; }
        BindingList<AllowDatabaseDate> DatabaseDates { get; set; }
        string LicenceNumber { get; set; }
        bool VolumesForecastReportsAccess { get; set; }
        bool WLTPAccess { get; set; }
    }
}
