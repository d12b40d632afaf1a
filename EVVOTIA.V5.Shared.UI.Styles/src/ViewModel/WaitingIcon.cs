namespace EVVOTIA.V5.Shared.UI.Styles.ViewModel
{
    /// <summary>
    /// The animation a waiting window shows beside its message.
    /// </summary>
    public enum WaitingIcon
    {
        None,
        ATIP
    }
}
