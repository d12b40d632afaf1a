namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// The incentives page: take rate adjusted.
    /// </summary>
    public interface IIncentivesSettings : ISettingsBase
    {
        bool TakeRateAdjusted { get; set; }
        bool TakeRateAdjustedEnabled { get; set; }
    }
}
