namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The error of a database or service status; NoError (also spelled OK and Ok) is no error.
    /// Spellings the parts use for one meaning are same-value aliases.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        OK = NoError,
        Ok = NoError,

        // Licence; LicenceInvalid is the id of its message (NotificationCodes.DataUpdateLicenceInvalidForProduct),
        // on which the Data Update UI re-installs the licence
        LicenceInvalid = 22002,
        LicenceExpired = 2,
        LicenceJobFailure = 3,
        /// <summary>The database is not in the licence.</summary>
        DatabaseNotLicensed = 4,
        LicenceUnlicensedDatabase = DatabaseNotLicensed,
        LicenceError = DatabaseNotLicensed,

        // Remote status file
        FileDownloadFailure = 10,
        UnableToRetrieveStatusFile = FileDownloadFailure,
        FileDownloadAccessDenied = 11,
        FileDownloadNoConnection = 12,
        FileDownloadProxyFailure = 13,
        UnableToProcessUpdates = 14,

        // Database downloads
        DatabaseDownloadFailed = 20,
        DatabaseFileDownloadFailed = 21,
        DownloadFailed = DatabaseFileDownloadFailed,
        DatabaseFileDownloadAuthenticationFailed = 22,
        DatabaseFileDownloadFailedToAcquireClientTokenCertificateHandle = 23,
        DatabaseFileDownloadAuthenticationFailedFileDeleted = 24,
        DownloadFailedghost = 25,

        // Database installs
        DatabaseInstallStatusFailed = 30,
        DatabaseInstallFailed = 31,
        DatabaseInstallCompletedWithErrors = 32,
        InstallFailedServiceUnavailable = 33,
        DatabaseUpdateInstallFailed = 34,
        DatabaseCountryMismatch = 35,
        DatabaseMakeMismatch = 36,
        DatabaseConfigurationMismatch = 37,
        DatabaseCategoryMismatch = 38,
        DatabaseVersionMismatch = 39,

        // Premark
        DatabasePremarkFailed = 40,
        PremarkFailedServiceUnavailable = 41,
        PremarkFailedServerNotAvailable = 42,

        // Uninstall and user data
        DatabaseUninstallError = 50,
        DatabaseInUseError = 51,
        DatabaseExportUserDataError = 52,
        DatabaseImportUserDataError = 53
    }
}
