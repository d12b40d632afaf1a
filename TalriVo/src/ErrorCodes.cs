namespace TalriVo
{
    /// <summary>
    /// The results of the Volume Forecast report calls. NoAccess is the default, which a cancelled
    /// download also gives.
    /// </summary>
    public enum ErrorCodes
    {
        NoAccess = 0,
        Success,
        AccessDenied,
        FileDoesntExist,
        FailOpen
    }
}
