using System.Collections.Generic;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The notification (message id of the message table, with its parameters) that tells a
    /// service or database status to the user and to the V5 Monitor: the error when there is
    /// one, otherwise the state.
    /// </summary>
    public class StatusMessage
    {
        /// <summary>No licence is installed (NotificationCodes.DataUpdateNullLicence).</summary>
        private const int NullLicence = 61131;

        /// <summary>The licence does not allow Data Update (NotificationCodes.DataUpdateLicenceInvalidForProduct).</summary>
        private const int LicenceInvalidForProduct = 22002;

        /// <summary>The service is downloading (NotificationCodes.SystemDownloading).</summary>
        private const int SystemDownloading = 22010;

        private const int ServiceError = 22001;

        private const int DatabaseError = 22300;

        private static readonly Dictionary<ErrorCode, int> ServiceErrors = new Dictionary<ErrorCode, int>
        {
            { ErrorCode.LicenceExpired, 22003 },
            { ErrorCode.LicenceJobFailure, 22004 },
            { ErrorCode.FileDownloadFailure, 22005 },
            { ErrorCode.FileDownloadAccessDenied, 22006 },
            { ErrorCode.FileDownloadNoConnection, 22007 },
            { ErrorCode.FileDownloadProxyFailure, 22008 },
            { ErrorCode.UnableToProcessUpdates, 22009 }
        };

        /// <summary>
        /// 22090 (connected) and 22092 are the ids the V5 Monitor notifier turns into 61126 and
        /// 61127 when a user, not the service, made the change.
        /// </summary>
        private static readonly Dictionary<ServiceStatus.ServiceState, int> ServiceStates = new Dictionary<ServiceStatus.ServiceState, int>
        {
            { ServiceStatus.ServiceState.Running, 22090 },
            { ServiceStatus.ServiceState.Stopped, 22091 },
            { ServiceStatus.ServiceState.Paused, 22093 },
            { ServiceStatus.ServiceState.Downloading, SystemDownloading },
            { ServiceStatus.ServiceState.Installing, 22011 }
        };

        private static readonly Dictionary<ErrorCode, int> DatabaseErrors = new Dictionary<ErrorCode, int>
        {
            { ErrorCode.DatabaseNotLicensed, 22301 },
            { ErrorCode.DatabaseDownloadFailed, 22302 },
            { ErrorCode.DatabaseFileDownloadFailed, 22303 },
            { ErrorCode.DatabaseFileDownloadAuthenticationFailed, 22304 },
            { ErrorCode.DatabaseFileDownloadFailedToAcquireClientTokenCertificateHandle, 22305 },
            { ErrorCode.DatabaseFileDownloadAuthenticationFailedFileDeleted, 22306 },
            { ErrorCode.DownloadFailedghost, 22307 },
            { ErrorCode.DatabaseInstallStatusFailed, 22308 },
            { ErrorCode.DatabaseInstallFailed, 22309 },
            { ErrorCode.DatabaseInstallCompletedWithErrors, 22310 },
            { ErrorCode.InstallFailedServiceUnavailable, 22311 },
            { ErrorCode.DatabaseUpdateInstallFailed, 22312 },
            { ErrorCode.DatabaseCountryMismatch, 22313 },
            { ErrorCode.DatabaseMakeMismatch, 22314 },
            { ErrorCode.DatabaseConfigurationMismatch, 22315 },
            { ErrorCode.DatabaseCategoryMismatch, 22316 },
            { ErrorCode.DatabaseVersionMismatch, 22317 },
            { ErrorCode.DatabasePremarkFailed, 22318 },
            { ErrorCode.PremarkFailedServiceUnavailable, 22319 },
            { ErrorCode.PremarkFailedServerNotAvailable, 22320 },
            { ErrorCode.DatabaseUninstallError, 22321 },
            { ErrorCode.DatabaseInUseError, 22322 },
            { ErrorCode.DatabaseExportUserDataError, 22323 },
            { ErrorCode.DatabaseImportUserDataError, 22324 }
        };

        private static readonly Dictionary<DatabaseUpdateState, int> DatabaseStates = new Dictionary<DatabaseUpdateState, int>
        {
            { DatabaseUpdateState.Complete, 22200 },
            { DatabaseUpdateState.Started, 22201 },
            { DatabaseUpdateState.DownloadStopping, 22202 },
            { DatabaseUpdateState.InstallStopping, 22203 },
            { DatabaseUpdateState.DatabaseUpdateCancel, 22204 },
            { DatabaseUpdateState.DownloadRetryPending, 22205 },
            { DatabaseUpdateState.WaitingToDownloadDatabase, 22206 },
            { DatabaseUpdateState.DownloadingInstaller, 22207 },
            { DatabaseUpdateState.WaitingToDownloadUpdate, 22208 },
            { DatabaseUpdateState.DownloadingUpdate, 22209 },
            { DatabaseUpdateState.WaitingToInstallDatabase, 22210 },
            { DatabaseUpdateState.InstallingScheduled, 22211 },
            { DatabaseUpdateState.InstallingDatabase, 22212 },
            { DatabaseUpdateState.WaitingToInstallUpdate, 22213 },
            { DatabaseUpdateState.UpdatedDatabase, 22214 },
            { DatabaseUpdateState.WaitingToPremarkDatabase, 22215 },
            { DatabaseUpdateState.PremarkingScheduled, 22216 },
            { DatabaseUpdateState.PremarkingCompleted, 22217 },
            { DatabaseUpdateState.Uninstalling, 22218 },
            { DatabaseUpdateState.Uninstalled, 22219 }
        };

        /// <summary>The first of the ids of user-data states: export, import, delete, each in progress then done.</summary>
        private const int UserDataStates = 22220;

        public int Id { get; set; }

        public object[] Parameters { get; set; }

        /// <summary>
        /// The message of a service status. A licence error names the missing licence when the
        /// licence manager has none; otherwise it says the licence does not allow Data Update.
        /// </summary>
        public static StatusMessage Resolve(ServiceStatus serviceStatus, ILicenceManager licenceManager)
        {
            if (serviceStatus.HasError)
            {
                int id;
                if (serviceStatus.Error == ErrorCode.LicenceInvalid)
                {
                    id = licenceManager != null && licenceManager.GetLicence() == null ? NullLicence : LicenceInvalidForProduct;
                }
                else if (!ServiceErrors.TryGetValue(serviceStatus.Error, out id))
                {
                    return new StatusMessage { Id = ServiceError, Parameters = new object[] { serviceStatus.Error } };
                }
                return new StatusMessage { Id = id, Parameters = new object[0] };
            }

            return new StatusMessage
            {
                Id = ServiceStates[serviceStatus.State],
                Parameters = serviceStatus.State == ServiceStatus.ServiceState.Downloading ? new object[] { "updates" } : new object[0]
            };
        }

        /// <summary>
        /// The message of a database status, with the database (its description, else its code),
        /// the update file and the user-data file as parameters {0}, {1} and {2}.
        /// </summary>
        public static StatusMessage Resolve(DatabaseStatus databaseStatus)
        {
            var info = databaseStatus.Database == null ? null : databaseStatus.Database.DatabaseInfo;
            var parameters = new object[]
            {
                info == null ? string.Empty : string.IsNullOrEmpty(info.Description) ? info.Code : info.Description,
                databaseStatus.Update == null || databaseStatus.Update.FileInfo == null ? string.Empty : databaseStatus.Update.FileInfo.Filename,
                databaseStatus.DatabaseUserDataFile ?? string.Empty
            };

            int id;
            if (databaseStatus.HasError)
            {
                id = DatabaseErrors.TryGetValue(databaseStatus.Error, out id) ? id : DatabaseError;
            }
            else if (databaseStatus.IsUserData())
            {
                // Export, import and delete take two ids each: one while the work runs, one
                // when it is done (the states alternate in the same way).
                var first = databaseStatus.IsExport() ? DatabaseUpdateState.ExportingUDVs
                    : databaseStatus.IsImport() ? DatabaseUpdateState.ImportingUdvs : DatabaseUpdateState.DeletingUDVs;
                var group = databaseStatus.IsExport() ? 0 : databaseStatus.IsImport() ? 1 : 2;
                id = UserDataStates + 2 * group + (databaseStatus.State - first) % 2;
            }
            else
            {
                id = DatabaseStates[databaseStatus.State];
            }

            return new StatusMessage { Id = id, Parameters = parameters };
        }
    }
}
