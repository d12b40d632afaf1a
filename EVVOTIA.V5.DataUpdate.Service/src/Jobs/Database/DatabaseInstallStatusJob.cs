/*
 * Drives one licensed database through install, update and premark stages as a Quartz job that
 * does one step per run. Each run reads the configuration and status from the job data map, works
 * out the next step, creates a trigger for a download, install or premark job, or for this job
 * again, stores it under CurrentTrigger and returns. A run that finds nothing to do resets the
 * status to UpdateUndefined. Execute first finishes a pending install, then handles the full
 * database unless the install type is UpdatesOnly, then handles updates unless it is DatabaseOnly.
 * InitialiseJob must fill the job data map before the first run, because Execute reads its keys
 * without checking for null.
 */
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Quartz;
using Quartz.Util;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// PersistJobDataAfterExecution writes changes to JobDetail.JobDataMap back after each run, so
    /// CurrentTrigger and the failed-updates list carry over to the next run.
    /// DisallowConcurrentExecution stops two runs of the same job detail from working on that map
    /// at once.
    /// </summary>
    [PersistJobDataAfterExecution]
    [DisallowConcurrentExecution]
    public class DatabaseInstallStatusJob : BaseDatabaseStatusJob
    {
        #region Constants

        /// <summary>
        /// Keys into the job data map: InitialiseJob stores values under them and Execute reads
        /// them back. The first three hold the JobKeys of the install-database, install-update and
        /// premark jobs that triggers are aimed at, and FailedUpdatesKey holds the list of update
        /// files that failed to install.
        /// </summary>
        public const string InstallDatabaseKey = "Install.Database.Key";
        public const string InstallUpdateKey = "Install.Update.Key";
        public const string PremarkDatabaseKey = "Premark.Database.Key";
        public const string FailedUpdatesKey = "Failed.Updates.Key";

        #endregion

        #region Constructors

        public DatabaseInstallStatusJob(IDatabaseManager databaseManager,
            IServiceJobController serviceJobController,
            IConfigurationManager configurationManager,
            ILicenceManager licenceManager)
            : base(databaseManager, serviceJobController, configurationManager, licenceManager)
        {        
        }

        #endregion

        #region Overrides of BaseStatusJob

        public override async Task Execute(IJobExecutionContext context)
        {
            var databaseConfig = context.JobDetail.JobDataMap.GetValue<DatabaseConfiguration>(UserDatabaseConfig);
            // The status object is changed in place all through Execute, so every UpdateState and
            // Error assignment below acts on it.
            var status = GetCurrentStatus(context.JobDetail);            

            // An unlicensed database sets LicenceUnlicensedDatabase, is reset to UpdateUndefined
            // and stores no new trigger.
            if (!_licenceManager.IsDatabaseLicensed(databaseConfig.Id))
            {
                _log.InfoFormat("Database {0} is not licensed", databaseConfig.Id);
                status.Error = ErrorCode.LicenceUnlicensedDatabase;
                ResetStatus(context.JobDetail, DatabaseUpdateState.UpdateUndefined, false, false);
                return;
            }

            // Update the database information
            UpdateDatabaseState(status.Database, _databaseManager, _serviceJobController);

            // With no error recorded, a WaitingToInstall state means the install job the previous
            // run triggered has finished, so this run moves the state forward and returns.
            if (!status.HasError)
            {
                // If the file has been downloaded and is waiting to be installed then update the state
                if (status.State == DatabaseUpdateState.WaitingToInstallDatabase ||
                    status.State == DatabaseUpdateState.WaitingToInstallUpdate)
                {
                    // A database install moves to InstallingDatabase, and the next run can premark
                    // from that state. An update install moves to UpdatedDatabase and the update
                    // is marked as installed.
                    if (status.State == DatabaseUpdateState.WaitingToInstallDatabase)
                        status.UpdateState(DatabaseUpdateState.InstallingDatabase);
                    else
                    {
                        status.UpdateState(DatabaseUpdateState.UpdatedDatabase, status.Update);

                        if (status.Update != null)
                            status.Update.IsInstalled = true;
                    }

                    // The trigger targets this same job's key with a null trigger key and the
                    // configured priority, so the job runs again and picks the following step.
                    var trigger = context.Scheduler.CreatePriorityTrigger(null, context.JobDetail.Key, (int)databaseConfig.Priority);
                    context.JobDetail.JobDataMap.Put(CurrentTrigger, trigger);
                    return;
                }
            }      

            // If this is an update only installation then skip to the update part
            if (databaseConfig.InstallType != DatabaseConfiguration.DatabaseInstallType.UpdatesOnly)
            {                
                // Only the Queue update type counts as not validated; every other update type is
                // passed to NewerDatabaseIsAvailable as validated.
                var hasDatabaseUpdateBeenValidated = databaseConfig.UpdateType != DatabaseConfiguration.DatabaseUpdateType.Queue;

                DatabaseInstallInfo installInfo;
                // When this returns true, installInfo holds the files and the timestamp of the
                // newer database.
                if (NewerDatabaseIsAvailable(_serviceJobController.Updates, status.Database, hasDatabaseUpdateBeenValidated, out installInfo))
                {
                    // Each full install gets its own directory, built from the download directory,
                    // the database id and the new database's timestamp.
                    var installDirectory = GetDatabaseTargetDirectory(_configurationManger.SystemConfiguration.DatabaseDownloadDirectory, databaseConfig.Id, installInfo.Timestamp);

                    ITrigger downloadTrigger;
                    // The download check comes first. When it yields a trigger, the state becomes
                    // WaitingToDownloadDatabase and the run ends, so a later run reaches the
                    // install check below once the files exist.
                    if (CreateDownloadTrigger("Database Install Download", context.JobDetail.Key, context.JobDetail.JobDataMap.GetValue<JobKey>(FileDownloadKey), databaseConfig.Id,
                        installInfo.Files, installDirectory, (int)databaseConfig.Priority, out downloadTrigger))
                    {
                        status.UpdateState(DatabaseUpdateState.WaitingToDownloadDatabase);
                        status.Error = ErrorCode.NoError;
                        context.JobDetail.JobDataMap.Put(CurrentTrigger, downloadTrigger);
                        return;
                    }

                    ITrigger installTrigger;
                    // isAutoInstall is true here, while DatabaseUpdateInstallStatusJob passes
                    // false for its installs.
                    if (CreateInstallTrigger(context.Scheduler, "Database Install", context.JobDetail.Key, context.JobDetail.JobDataMap.GetValue<JobKey>(InstallDatabaseKey), databaseConfig.Id,
                        installInfo.Files, installDirectory, (int)databaseConfig.Priority, databaseConfig.ArchiveFiles, isAutoInstall: true, trigger: out installTrigger))
                    {
                        status.UpdateState(DatabaseUpdateState.WaitingToInstallDatabase);
                        status.Error = ErrorCode.NoError;
                        context.JobDetail.JobDataMap.Put(CurrentTrigger, installTrigger);
                        return;
                    }

                    // Else the install directory exists and includes the files, therefore just allow a fall through and install
                }
                else if (databaseConfig.Premark &&
                    databaseConfig.InstallType == DatabaseConfiguration.DatabaseInstallType.DatabaseOnly &&
                    status.State == DatabaseUpdateState.InstallingDatabase)
                {
                    // Premark only happens when no newer database was found, the install type is
                    // DatabaseOnly and an earlier run set InstallingDatabase. Other install types
                    // premark only after the update loop.
                    var premarkTrigger = CreatePremarkTrigger(context, databaseConfig);
                    status.UpdateState(DatabaseUpdateState.WaitingToPremarkDatabase);
                    context.JobDetail.JobDataMap.Put(CurrentTrigger, premarkTrigger);
                    return;
                }
            }

            // If this is a database only installation then skip the update part
            if (databaseConfig.InstallType != DatabaseConfiguration.DatabaseInstallType.DatabaseOnly)
            {
                // Compare against the updates
                if (status.Database.LastInstalledUpdateDate != null)
                {
                    // Updates are checked only when LastInstalledUpdateDate has a value; otherwise
                    // the job goes straight to the final reset.
                    _log.InfoFormat("Last update date is {0}", status.Database.LastInstalledUpdateDate.ToString());

                    var allUpdates = GetPendingDatabaseUpdates(_serviceJobController.Updates, status.Database.LastInstalledUpdateDate.Value, databaseConfig.DatabaseInfo, databaseConfig.ApplyVolumesUpdates);
                    var currentUpdates = _databaseManager.GetUpdates(databaseConfig.Id, InstallType.Automatic).ToList();
                    // UpdatesToInstall starts as pending minus recorded failures. For example, 5
                    // pending updates and 1 failure give 4, and the loop then takes one off for
                    // each update it passes over without using continue.
                    var failedUpdates = context.JobDetail.JobDataMap.GetValue<List<DatabaseUpdateFileInfo>>(FailedUpdatesKey);

                    // Do not include updates that either failed to install or they are already installed
                    status.UpdatesToInstall = allUpdates.Count() - failedUpdates.Count;

                    // Find the first one to be downloaded and/or installed
                    foreach (var update in allUpdates)
                    {
                        // An update is a candidate only if Compare matches it against neither the
                        // automatically installed updates nor the failed list. The loop stops at
                        // the first candidate that gets a trigger, and updates are visited in the
                        // order GetPendingDatabaseUpdates returns them.
                        var fileInfo = update.ToDatabaseUpdateFileInfo();
                        if (!currentUpdates.Any(u => u.Compare(fileInfo)) &&
                            !failedUpdates.Any(u => u.Compare(fileInfo)))
                        {
                            ITrigger downloadTrigger;
                            // Update files go to the shared updates download directory, not to a
                            // directory per database as full installs do.
                            if (CreateDownloadTrigger("Database Update Install Download", context.JobDetail.Key, context.JobDetail.JobDataMap.GetValue<JobKey>(FileDownloadKey), databaseConfig.Id, 
                                new DatabaseFileInfo[] { new DatabaseFileInfo() { Filename = update.Filename, Timestamp = update.Timestamp } },
                                _configurationManger.SystemConfiguration.UpdatesDownloadDirectory, (int)databaseConfig.Priority, out downloadTrigger))
                            {
                                status.UpdateState(DatabaseUpdateState.WaitingToDownloadUpdate, ConvertToDatabaseUpdate(databaseConfig.DatabaseInfo.Code, update));
                                context.JobDetail.JobDataMap.Put(CurrentTrigger, downloadTrigger);
                                return;
                            }

                            // This is reached when no download is needed. If the last run recorded
                            // an error for this same file, its install failed: the file is added
                            // to the failed list, the error is cleared, and the loop moves on
                            // without taking one off the count.
                            if (status.HasError &&
                                status.Update.FileInfo.Compare(fileInfo))
                            {
                                // Else the update failed to install, therefore skip it and allow a further update to proceed
                                _log.WarnFormat("Skipping update file {0} as it failed to install", status.Update.FileInfo.Filename);
                                failedUpdates.Add(status.Update.FileInfo);
                                status.Error = ErrorCode.NoError;
                                continue;
                            }

                            ITrigger installTrigger;
                            if (CreateInstallTrigger(context.Scheduler, "Database Update Install", context.JobDetail.Key, context.JobDetail.JobDataMap.GetValue<JobKey>(InstallUpdateKey), databaseConfig.Id,
                                new DatabaseFileInfo[] { new DatabaseFileInfo() { Filename = update.Filename, Timestamp = update.Timestamp } }, _configurationManger.SystemConfiguration.UpdatesDownloadDirectory,
                                (int)databaseConfig.Priority, databaseConfig.ArchiveFiles, isAutoInstall: true, trigger: out installTrigger))
                            {
                                status.UpdateState(DatabaseUpdateState.WaitingToInstallUpdate, ConvertToDatabaseUpdate(databaseConfig.DatabaseInfo.Code, update));
                                context.JobDetail.JobDataMap.Put(CurrentTrigger, installTrigger);
                                return;
                            }
                        }

                        // Reduce the counter whenever an update has been skipped
                        status.UpdatesToInstall--;
                    }

                    // This is reached when the loop created no trigger. The database is premarked
                    // if that is configured and the state shows a database or update install has
                    // just finished.
                    if (databaseConfig.Premark &&
                        (status.State == DatabaseUpdateState.UpdatedDatabase ||
                        status.State == DatabaseUpdateState.InstallingDatabase))
                    {
                        var premarkTrigger = CreatePremarkTrigger(context, databaseConfig);
                        status.UpdateState(DatabaseUpdateState.WaitingToPremarkDatabase);
                        context.JobDetail.JobDataMap.Put(CurrentTrigger, premarkTrigger);
                        return;
                    }
                }                
            }

            ResetStatus(context.JobDetail, DatabaseUpdateState.UpdateUndefined, false, true);
        }

        /// <summary>
        /// Creates a trigger named "Premark Database" in a group named after the database id. It is
        /// aimed at the premark job stored at initialisation and carries the database name and this
        /// job's key as ParentJobKey in its own data map.
        /// </summary>
        private ITrigger CreatePremarkTrigger(IJobExecutionContext context, DatabaseConfiguration userDbConfig)
        {
            var trigger = context.Scheduler.CreatePriorityTrigger(new TriggerKey("Premark Database", userDbConfig.Id),
                context.JobDetail.JobDataMap.GetValue<JobKey>(PremarkDatabaseKey),
                (int)userDbConfig.Priority);
            trigger.JobDataMap.Put("Database.Name", userDbConfig.Id);
            trigger.JobDataMap.Put(ParentJobKey, context.JobDetail.Key);
            _log.DebugFormat("Created trigger {0}", trigger.Key.ToString());
            return trigger;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Calls the base overload, then adds the three job keys and a new empty failed-updates
        /// list. Execute reads Count on that list directly, so this must run before the first
        /// Execute.
        /// </summary>
        public static void InitialiseJob(IJobDetail job, DatabaseConfiguration databaseConfig, JobKey fileDownloadJobKey,
            JobKey installDatabaseJobKey, JobKey installUpdateJobKey, JobKey premarkDatabaseJobKey, Shared.Database database)
        {
            InitialiseJob(job, databaseConfig, fileDownloadJobKey, database);
            job.JobDataMap.Put(InstallDatabaseKey, installDatabaseJobKey);
            job.JobDataMap.Put(InstallUpdateKey, installUpdateJobKey);
            job.JobDataMap.Put(PremarkDatabaseKey, premarkDatabaseJobKey);
            job.JobDataMap.Put(FailedUpdatesKey, new List<DatabaseUpdateFileInfo>());
        }

        #endregion
    }
}
