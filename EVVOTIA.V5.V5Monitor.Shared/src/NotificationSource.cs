namespace EVVOTIA.V5.V5Monitor.Shared
{
    public enum SeverityLevel
    {
        Green = 0,
        Amber = 1,
        Red = 2,

        // The other parts' spellings of the same levels. Enum.ToString may give any of them; what
        // goes on the wire is the first name of a value (see Extensions.Name).
        Normal = Green,
        HEALTHY = Green,
        Success = Green,
        Information = Green,
        Warning = Amber,
        Inform = Amber,
        Medium = Amber,
        Critical = Red,
        High = Red
    }

    /// <summary>
    /// Numeric values are part of the wire format; changing them breaks existing clients.
    /// </summary>
    public enum NotificationType
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        Debug = 4,

        // The other parts' spellings of the same types; the first name of a value is the one
        // stored and sent.
        Unknown = None,
        INFO = Info,
        Information = Info,
        InAck = Info,
        Success = Info,
        Temporary = Info,
        WARNING = Warning,
        ERROR = Error,
        Alarm = Error,
        Failure = Error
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

        /// <summary>
        /// The V5 client: the Excel add-in and the tools it starts.
        /// </summary>
        AddIn = 7,
        Server = 8,
        UpdEmailNotificationSvcConsent = 9,
        Unknown = 10,

        // The other parts' spellings of the same sources; the first name of a value is the one
        // stored and sent.
        EVVOTIA_LICENSE = Licence,
        EQF = Licence,
        V5 = Licence,
        DATA_UPDATE_SERVICE = DataUpdate,
        OnDataUpdate = DataUpdate,
        Application = DataUpdate,
        Network = DataUpdate,
        OnQuickUpdate = QuickUpdate,
        V5_SERVICE = System,
        OnSystem = System,
        V5Monitor = System,
        WLTPNormalisation = WLTP,
        DllSetup = LicensedProcedure,
        V5LicensedFunction = LicensedProcedure,
        HTML_UPDATE = V5Update,
        V5AddIn = AddIn,
        EvvotiaExcel = AddIn,
        Shell = AddIn,
        Database = AddIn,
        Product = AddIn,
        App = AddIn
    }
}
