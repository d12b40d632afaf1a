namespace EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger
{
    /// <summary>
    /// The messages of the Data Update UI. The names its senders use and the names its receivers
    /// register for the same message share one value.
    /// </summary>
    public enum MessageTypes
    {
        MSG_DATABASECHANGE,
        MSG_DBCHANGE = MSG_DATABASECHANGE,
        MSG_DBSTATUSCHANGE,
        MSG_DBSTATUS = MSG_DBSTATUSCHANGE,
        MSG_CONFIGSTATUSCHANGE,
        MSG_DBCONFIGRELOAD = MSG_CONFIGSTATUSCHANGE,
        RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED,
        MSG_SETMAINGRIDERRMSG = RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED,
        CHANNEL_STATE_CHANGED,
        RemoteConnectionMessage = CHANNEL_STATE_CHANGED,
        MSG_DISCONNECTED,
        ShowConnectingControlMessage = MSG_DISCONNECTED,
        MSG_RECONNECTED,
        ReconnectMessage = MSG_RECONNECTED,
        MSG_PLAY,
        SERVICE_STARTED = MSG_PLAY,
        MSG_STOP,
        SERVICE_STOPPED = MSG_STOP,
        MSG_PAUSE,
        SERVICE_PAUSED = MSG_PAUSE,
        MSG_PAUSED,
        SERVICE_RESUMED = MSG_PAUSED,
        MSG_SYSTEMSTATUSCHANGE,
        MSG_DBQUICKUPDATE
    }

    /// <summary>
    /// What NotifyColleagues did: delivered, or not (every other name means not delivered).
    /// </summary>
    public enum NotificationResult
    {
        Delivered,
        NotRegistered,
        Default = NotRegistered,
        NotRequested = NotRegistered,
        Failed = NotRegistered,
        NoColleaguesMatched = NotRegistered,
        MessageTypeNotRegistered = NotRegistered,
        UnknownMessage = NotRegistered,
        RecipientNotRegistered = NotRegistered,
        ActionNotSupported = NotRegistered,
        ListenerNotRegisteredException = NotRegistered,
        IncompatibleTypesException = NotRegistered
    }
}
