using System;
using System.Linq;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using Microsoft.Practices.Unity;
using Quartz;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// Checks if there are any updates for a user database and downloads them.
    /// </summary>    
    [PersistJobDataAfterExecution]
    [DisallowConcurrentExecution]
    public class DatabaseDownloadStatusJob : BaseDatabaseStatusJob
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="DatabaseDownloadStatusJob"/>.
        /// </summary>
        /// <param name="databaseManager">An instance implementing the <see cref="IDatabaseManager"/> interface.</param>
        /// <param name="remoteStatusManager">An instance implementing the <see cref="IServiceJobController"/> interface.</param>
        /// <param name="configurationManager">An instance implementing the <see cref="IConfigurationManager"/> interface.</param>
        ///<param name="licenceManager">An instance implmenting <see cref="ILicenceManager"/>.</param>
        public DatabaseDownloadStatusJob(IDatabaseManager databaseManager, IServiceJobController remoteStatusManager, IConfigurationManager configurationManager, ILicenceManager licenceManager)
            : base(databaseManager, remoteStatusManager, configurationManager, licenceManager)
        {
        }

        #endregion

        /// <summary>
        /// Implementation of <see cref="IJob"/>.
        /// Called by the <see cref="IScheduler" /> when a
        /// <see cref="ITrigger" /> fires that is associated with the
        /// <see cref="IJob" />.
        /// </summary>
        public override async Task Execute(IJobExecutionContext context)
        {
            // Reads the job detail's own map, not the merged map, so trigger data cannot override
            // it. PersistJobDataAfterExecution keeps the CurrentTrigger entry put below for later
            // runs.
            DatabaseConfiguration dbConfig = context.JobDetail.JobDataMap.GetValue<DatabaseConfiguration>(UserDatabaseConfig);

            DatabaseStatus status = GetCurrentStatus(context.JobDetail);

            // Unlicensed databases get an error, a NoUpdates state and no downloads.
            if (!_licenceManager.IsDatabaseLicensed(dbConfig.Id))
            {
                _log.InfoFormat("Database {0} is not licensed", dbConfig.Id);
                status.Error = ErrorCode.DatabaseNotLicensed;
                ResetStatus(context.JobDetail, DatabaseUpdateState.NoUpdates, clearError: false);
                return;
            }

            // The installed state is refreshed before it is compared with the available updates.
            UpdateDatabaseState(status.Database, _databaseManager, _serviceJobController);

            // Every update type other than NetDataAndOnlineUpdates excludes online updates.
            bool excludeOnlineUpdates = dbConfig.UpdateType != DatabaseConfiguration.DatabaseUpdateType.NetDataAndOnlineUpdates;

            //If the installed database isn't as new as the latest version
            if (NewerDatabaseIsAvailable(_serviceJobController.Updates, status.Database, excludeOnlineUpdates, out DatabaseInstallInfo installInfo)
                && dbConfig.InstallType != DatabaseConfiguration.DatabaseInstallType.InstallUpdateOnly)
            {
                // Each full database download goes into its own directory, keyed by database id
                // and timestamp.
                string targetDirectory = GetDatabaseTargetDirectory(_configurationManger.SystemConfiguration.DatabaseDownloadDirectory, dbConfig.Id, installInfo.Timestamp);

                //Download the files for the new database update
                ITrigger downloadTrigger;
                // At most one download is scheduled per run, and a full database takes precedence
                // over updates. If no trigger is created, the run falls through to the update
                // check.
                if (CreateDownloadTrigger("Database Download", context.JobDetail.Key, context.JobDetail.JobDataMap.GetValue<JobKey>(FileDownloadKey), dbConfig.Id, installInfo.Files.ToList(), targetDirectory, (int)dbConfig.Priority, out downloadTrigger))
                {
                    status.UpdateState(DatabaseUpdateState.DownloadingInstaller);

                    // Set the current trigger so that it can be cancelled if the update is manually cancelled
                    context.JobDetail.JobDataMap.Put(CurrentTrigger, downloadTrigger);
                    return;
                }
            }

            if (dbConfig.InstallType != DatabaseConfiguration.DatabaseInstallType.InstallDatabaseOnly)
            {
                //If there are any updates that are applicable then download
                DateTime? updateDate = status.Database.LastInstalledUpdateDate.HasValue ? status.Database.LastInstalledUpdateDate : installInfo?.Timestamp;

                _log.InfoFormat("Last update date is {0}", updateDate.ToString());

                // Needs a date: without a last installed update date or install info, no updates
                // are checked.
                if (!updateDate.HasValue)
                {
                    ResetStatus(context.JobDetail, DatabaseUpdateState.NoUpdates, clearError: false, clearUpdate: true);
                    return;
                }

                var onlineUpdates = GetPendingDatabaseUpdates(_serviceJobController.Updates, updateDate.Value, dbConfig.DatabaseInfo, dbConfig.ApplyVolumesUpdates);

                // Counts every pending update, although only one is scheduled per run.
                status.UpdatesToInstall = onlineUpdates.Count();

                // The first update whose trigger is created wins. Update files share the common
                // updates download directory.
                foreach (var update in onlineUpdates)
                {
                    ITrigger downloadTrigger;
                    if (CreateDownloadTrigger("Database Update Download", context.JobDetail.Key, context.JobDetail.JobDataMap.GetValue<JobKey>(FileDownloadKey), dbConfig.Id, new DatabaseFileInfo[] { new DatabaseFileInfo { Filename = update.Filename, Timestamp = update.Timestamp } }, _configurationManger.SystemConfiguration.UpdatesDownloadDirectory, (int)dbConfig.Priority, out downloadTrigger))
                    {
                        status.UpdateState(DatabaseUpdateState.DownloadingUpdate, ConvertToDatabaseUpdate(dbConfig.DatabaseInfo.Code, update));

                        // Set the current trigger so that it can be cancelled if the update is manually cancelled
                        context.JobDetail.JobDataMap.Put(CurrentTrigger, downloadTrigger);
                        return;
                    }
                }
            }

            // Reached only when nothing was scheduled.
            ResetStatus(context.JobDetail, DatabaseUpdateState.NoUpdates, clearError: false, clearUpdate: true);
        }

        /// <summary>
        /// Adds the required job initialisation data to the job detail's data map.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="databaseConfig"></param>
        /// <param name="fileDownloadJobKey"></param>
        /// <param name="database"></param>
        public static void InitialiseJob(IJobDetail job, DatabaseConfiguration databaseConfig, JobKey fileDownloadJobKey, EVVOTIA.V5.DataUpdate.Shared.Database database)
        {
            // Delegates entirely to the base; this job adds no data of its own.
            BaseDatabaseStatusJob.InitialiseJob(job, databaseConfig, fileDownloadJobKey, database);
        }
    }
}
