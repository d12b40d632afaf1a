namespace EVVOTIA.V5.Shared.Messaging
{
    /// <summary>
    /// Message ids that the add-in names; each value is the id of its text.
    /// </summary>
    public enum MessageStatsCode
    {
        UnexpectedError = 61044,
        MaximumNumberOfVScellsReached = 61048,
        EVVOTIADataBridgeNotification = 61051
    }
}
