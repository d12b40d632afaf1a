namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The agricultural equipment page: the full-specification filter.
    /// </summary>
    public interface IAgricultureSettings : ISettingsBase
    {
        bool SetControl { get; }
        bool VehicleWithFullSpec { get; set; }
    }
}
