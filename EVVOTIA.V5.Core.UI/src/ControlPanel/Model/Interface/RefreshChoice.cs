namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface
{
    /// <summary>
    /// Enumuration for data refresh option
    /// </summary>
    public enum RefreshChoice
    {
        /// <summary>
        /// Implicitly 0, so a default RefreshChoice never refreshes automatically.
        /// </summary>
        NeverAutomaticallyRefresh,
        RefreshWhenWorkBookIsOutOfDate,
        RefreshWhenQueryIsReRun
    }
}
