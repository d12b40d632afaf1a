namespace EVVOTIA.V5.V5Monitor.Shared
{
    public enum SeverityLevel
    {
        Green = 0,
        Amber = 1,
        Red = 2
    }

    /// <summary>
    /// Numeric values are part of the wire format; changing them breaks existing clients.
    /// </summary>
    public enum NotificationType
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }

    public enum NotificationSource
    {
        /// <summary>
        /// Later members are numbered implicitly, so inserting one renumbers those after it.
        /// </summary>
        Licence = 0,
        DataUpdate,
        QuickUpdate,
        System,
        WLTP,
        LicensedProcedure,
        V5Update,
    }
}
