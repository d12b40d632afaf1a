namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Message ids of the notifications the service sends about V5 updates; each value is the id of
    /// its text in the message table.
    /// </summary>
    public enum ClientMessageIndex
    {
        V5Update = 61140,
        V5UpdateFailed = 61141
    }
}
