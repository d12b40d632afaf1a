/*
 * Installs a list of update files into an installed database as a Quartz job that handles one file
 * per run at a fixed priority of 10. SetUpdateFiles stores the list in the job data map. After
 * each install the run removes that file from the list and, on success, triggers this job again.
 * Otherwise it walks the remaining files and creates a download or install trigger for the first
 * one it can, storing it under CurrentTrigger. Files that are neither on disk nor in the
 * controller's update catalogue are skipped with a warning. When no trigger is created, or the
 * database is not installed, the status resets to UpdateCompleted.
 */
using System.Collections.Generic;
using Quartz;
using Quartz.Util;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using System.IO;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using System.Linq;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    /// <summary>
    /// PersistJobDataAfterExecution writes the job data map back after each run, and
    /// DisallowConcurrentExecution stops two runs of one job detail from overlapping.
    /// </summary>
    [PersistJobDataAfterExecution]
    [DisallowConcurrentExecution]
    public class DatabaseUpdateInstallStatusJob : BaseDatabaseStatusJob
    {
        #region Constants

        /// <summary>
        /// Holds the same string as DatabaseInstallStatusJob.InstallUpdateKey.
        /// </summary>
        public const string InstallUpdateKey = "Install.Update.Key";
        public const string UpdateFilesKey = "Updates.Files.Key";
        /// <summary>
        /// Every trigger this job creates uses this fixed priority, unlike
        /// DatabaseInstallStatusJob, which takes the priority from the configuration.
        /// </summary>
        public const int Priority = 10;

        #endregion

        #region Constructors

        public DatabaseUpdateInstallStatusJob(IDatabaseManager databaseManager,
            IServiceJobController serviceJobController,
            IConfigurationManager configurationManager,
            ILicenceManager licenceManager)
            : base(databaseManager, serviceJobController, configurationManager,
            licenceManager)
        {
        }

        #endregion

        #region Overrides of BaseStatusJob

        public override async Task Execute(IJobExecutionContext context)
        {
            var databaseConfig = context.JobDetail.JobDataMap.GetValue<DatabaseConfiguration>(UserDatabaseConfig);
            // Read without a null check, so SetUpdateFiles must have been called before the job
            // runs.
            var updateFiles = context.JobDetail.JobDataMap.GetValue<List<DatabaseUpdateFileInfo>>(UpdateFilesKey);
            var status = GetCurrentStatus(context.JobDetail);            

            // When unlicensed, the job reports zero updates left and resets to UpdateCompleted
            // with the last flag true.
            if (!_licenceManager.IsDatabaseLicensed(databaseConfig.Id))
            {
                _log.InfoFormat("Database {0} is not licensed", databaseConfig.Id);
                status.Error = ErrorCode.LicenceUnlicensedDatabase;
                status.UpdatesToInstall = 0;
                ResetStatus(context.JobDetail, DatabaseUpdateState.UpdateCompleted, false, true);
                return;
            }

            // Update the database information
            UpdateDatabaseState(status.Database, _databaseManager, _serviceJobController);

            if (status.State == DatabaseUpdateState.WaitingToInstallUpdate)
            {
                if (status.Update != null)
                {
                    // The file just installed is removed from the list whether or not it failed,
                    // so a failed file is not tried again. Matching compares the bare file name
                    // and the timestamp, so a list entry "folder/u1.upd" with timestamp T matches
                    // a status file "u1.upd" with timestamp T.
                    if (updateFiles.Exists(u => status.Update.FileInfo.Compare(Path.GetFileName(u.Filename), u.Timestamp)))
                    {
                        // FindIndex uses the same predicate that Exists just matched, so the index
                        // it returns is never -1.
                        updateFiles.RemoveAt(updateFiles.FindIndex(u => status.Update.FileInfo.Compare(Path.GetFileName(u.Filename), u.Timestamp)));
                    }
                }

                // On success the state becomes UpdatedDatabase and this job triggers itself to
                // carry on with the next file. On error the run falls through and works on the
                // remaining list.
                if (!status.HasError)
                {
                    status.UpdateState(DatabaseUpdateState.UpdatedDatabase, status.Update);

                    if (status.Update != null)
                        status.Update.IsInstalled = true;

                    var trigger = context.Scheduler.CreatePriorityTrigger(null, context.JobDetail.Key, Priority);
                    context.JobDetail.JobDataMap.Put(CurrentTrigger, trigger);
                    _log.DebugFormat("Created trigger for job {0}", context.JobDetail.Key.ToString());
                    return;
                }
            }

            // Files are processed only once the database reports it is installed.
            if (status.Database.IsInstalled)
            {
                // Update the files to install
                status.UpdatesToInstall = updateFiles.Count;
                // The count is the files still in the list; the loop never lowers it.
                _log.DebugFormat("{0} update(s) left to install", status.UpdatesToInstall);

                // The catalogue lookup below runs only when the controller reports it has updates,
                // and it matches by bare file name and timestamp.
                foreach (var updateFile in updateFiles)
                {
                    var databaseUpdate = default(DatabaseUpdate);

                    // Locate the update item information
                    var updateItem = _serviceJobController.HasUpdates ?
                        _serviceJobController.Updates.FirstOrDefault(u => updateFile.Compare(Path.GetFileName(u.Filename), u.Timestamp)) :
                        default(IUpdateItem);                        

                    // Check to see if it has been downloaded
                    if (FileExists(updateFile))
                    {
                        // A file already on disk uses the catalogue details when the catalogue has
                        // an entry. Otherwise it gets a minimal DatabaseUpdate built from the
                        // configuration and the bare file name.
                        if (updateItem == null)
                        {
                            databaseUpdate = new DatabaseUpdate()
                            {
                                Country = databaseConfig.DatabaseInfo.Country,
                                DatabaseInfo = databaseConfig.DatabaseInfo,
                                FileInfo = new DatabaseUpdateFileInfo()
                                {
                                    Filename = Path.GetFileName(updateFile.Filename),
                                    Timestamp = updateFile.Timestamp
                                },
                                IsInstalled = false
                            };
                        }
                        else
                        {
                            databaseUpdate = ConvertToDatabaseUpdate(databaseConfig.DatabaseInfo.Code, updateItem);
                        }
                    }
                    else
                    {
                        // A file that is neither on disk nor in the catalogue stays in the list
                        // but is skipped on this run.
                        if (updateItem == null)
                        {
                            _log.WarnFormat("Unable to find file {0}", updateFile.Filename);
                            continue;
                        }
                        else
                        {
                            // For a catalogue file not yet on disk, the job tries a download
                            // first. If no download trigger is created, it falls through to the
                            // install attempt below.
                            databaseUpdate = ConvertToDatabaseUpdate(databaseConfig.DatabaseInfo.Code, updateItem);

                            // Try to schedule a download
                            ITrigger downloadTrigger;
                            if (CreateDownloadTrigger("Database Update Install Download", context.JobDetail.Key,
                                context.JobDetail.JobDataMap.GetValue<JobKey>(FileDownloadKey), databaseConfig.Id,
                                new DatabaseFileInfo[] { new DatabaseFileInfo() { Filename = updateItem.Filename, Timestamp = updateItem.Timestamp } },
                                _configurationManger.SystemConfiguration.UpdatesDownloadDirectory, Priority, out downloadTrigger))
                            {
                                status.UpdateState(DatabaseUpdateState.WaitingToDownloadUpdate, databaseUpdate);
                                status.Error = ErrorCode.NoError;
                                context.JobDetail.JobDataMap.Put(CurrentTrigger, downloadTrigger);
                                return;
                            }
                        }
                    }

                    // The install uses the list entry's own file name, which may include a path,
                    // and passes isAutoInstall false.
                    ITrigger installTrigger;
                    if (CreateInstallTrigger(context.Scheduler, "Database Update Install", context.JobDetail.Key,
                        context.JobDetail.JobDataMap.GetValue<JobKey>(InstallUpdateKey), databaseConfig.Id,
                        new DatabaseFileInfo[] { new DatabaseFileInfo() { Filename = updateFile.Filename, Timestamp = updateFile.Timestamp } }, _configurationManger.SystemConfiguration.UpdatesDownloadDirectory,
                        Priority, databaseConfig.ArchiveFiles, isAutoInstall: false, trigger: out installTrigger))
                    {
                        status.UpdateState(DatabaseUpdateState.WaitingToInstallUpdate, databaseUpdate);
                        status.Error = ErrorCode.NoError;
                        context.JobDetail.JobDataMap.Put(CurrentTrigger, installTrigger);
                        return;
                    }
                }
            }

            // Finished
            ResetStatus(context.JobDetail, DatabaseUpdateState.UpdateCompleted, false, false);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Calls the base overload, then stores the install-update job key. The file list is set
        /// separately through SetUpdateFiles.
        /// </summary>
        public static void InitialiseJob(IJobDetail job, DatabaseConfiguration databaseConfig, JobKey fileDownloadJobKey,
            JobKey installUpdateJobKey, Shared.Database database)
        {
            InitialiseJob(job, databaseConfig, fileDownloadJobKey, database);
            job.JobDataMap.Put(InstallUpdateKey, installUpdateJobKey);
        }

        public static void SetUpdateFiles(IJobDetail job, IEnumerable<DatabaseUpdateFileInfo> updateFiles)
        {
            // ToList stores a List, which is the type that Execute and GetUpdateFiles read back.
            job.JobDataMap.Put(UpdateFilesKey, updateFiles.ToList());
        }

        public static IEnumerable<DatabaseUpdateFileInfo> GetUpdateFiles(IJobDetail job)
        {
            // Returns an empty sequence when the key is missing or its value is not a List of
            // update file info.
            return job.JobDataMap.Get(UpdateFilesKey) as List<DatabaseUpdateFileInfo> ?? Enumerable.Empty<DatabaseUpdateFileInfo>();
        }

        #endregion

        #region Private Members
        
        /// <summary>
        /// Counts as downloaded only if a file with a last write time exactly equal to the
        /// Timestamp exists, either at the stored path or under the bare name in the updates
        /// download directory.
        /// </summary>
        private bool FileExists(DatabaseUpdateFileInfo UpdateFileInfo)
        {
            // First check the fully qualified name
            if (File.Exists(UpdateFileInfo.Filename) &&
                File.GetLastWriteTimeUtc(UpdateFileInfo.Filename) == UpdateFileInfo.Timestamp)
                return true;

            // Next the default file location
            var filename = Path.Combine(_configurationManger.SystemConfiguration.UpdatesDownloadDirectory, Path.GetFileName(UpdateFileInfo.Filename));
            if (File.Exists(filename) &&
                File.GetLastWriteTimeUtc(filename) == UpdateFileInfo.Timestamp)
                return true;

            return false;
        }

        #endregion
    }
}
