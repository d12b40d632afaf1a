namespace EVVOTIA.V5.Shared.Messaging.MessageCodes
{
    /// <summary>
    /// Message ids that the Data Update UI names; each value is the id of its text.
    /// </summary>
    public enum NotificationCodes
    {
        ErrorRunningSysDiagnostics = 57,
        DisabledFunctionOfflineMode = 61040,
        ConnectionEstablishmentFailure = 61041,
        InvalidInstallationFiles = 61042,
        DisabledFunctionWhileUpdating = 61043,
        DataUpdateNullLicence = 61131,
        DataUpdateLicenceInvalidForProduct = 22002,
        SystemDownloading = 22010
    }
}
