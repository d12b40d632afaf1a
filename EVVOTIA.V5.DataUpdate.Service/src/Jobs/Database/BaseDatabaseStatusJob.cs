/*
 * Shared base for Quartz jobs that track one database's update status and pass work to download
 * and install jobs by building triggers. Status and settings live in the job's JobDataMap under
 * the public key constants. InitialiseJob stores a fresh status, the file-download job key and the
 * user configuration, and the static helpers read or reset them later. NewerDatabaseIsAvailable
 * compares the installed date with the latest update and yields a file list. CreateDownloadTrigger
 * turns that list into a trigger for files still missing or stale, and CreateInstallTrigger into
 * one for files that are all present with the expected timestamps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Quartz;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using Quartz.Util;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Jobs.Database
{
    public abstract class BaseDatabaseStatusJob : IJob
    {
        /// <summary>
        /// JobDataMap keys. CurrentStatus and CurrentTrigger are read back by GetCurrentStatus and
        /// GetCurrentTrigger. ParentJobKey is written on both kinds of trigger built here and read
        /// by GetParentJobKey.
        /// </summary>
        public const string CurrentStatus = "Current.Status";
        public const string CurrentTrigger = "Current.Trigger";
        public const string UserDatabaseConfig = "User.Database.Config";
        public const string FileDownloadKey = "File.Download.Key";
        public const string ParentJobKey = "Parent.Job.Key";

        #region IJob Members

        public abstract Task Execute(IJobExecutionContext context);

        #endregion IJob Members

        /// <summary>
        /// The logger is created from GetType(), so messages carry the concrete derived job's class
        /// rather than this base.
        /// </summary>
        protected ILog _log;
        protected readonly IDatabaseManager _databaseManager;
        protected readonly IServiceJobController _serviceJobController;
        protected readonly IConfigurationManager _configurationManger;
        protected readonly ILicenceManager _licenceManager;

        protected BaseDatabaseStatusJob(IDatabaseManager databaseManager, IServiceJobController serviceJobController,
            IConfigurationManager configurationManager, ILicenceManager licenceManager)
        {
            Throw.IfNull(databaseManager, "databaseManager");
            Throw.IfNull(serviceJobController, "serviceJobController,");
            Throw.IfNull(configurationManager, "configurationManager");
            Throw.IfNull(licenceManager, "licenceManager");

            _databaseManager = databaseManager;
            _serviceJobController = serviceJobController;
            _configurationManger = configurationManager;
            _licenceManager = licenceManager;

            _log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Returns true and fills databaseInstallInfo only when the matching update is newer than
        /// the installed DatabaseDate, or when there is no installed date at all. With useInterim,
        /// the interim timestamp and file list are used if that item offers an interim database.
        /// Example: installed on day 10 and latest item on day 12 gives install info with the
        /// day-12 timestamp; installed on day 12 gives false. A null or non-matching update list
        /// gives false.
        /// </summary>
        protected bool NewerDatabaseIsAvailable(IEnumerable<IUpdateItem> latestUpdates, Shared.Database database, bool useInterim, out DatabaseInstallInfo databaseInstallInfo)
        {
            databaseInstallInfo = null;

            var latestDbDateTime = DateTime.MinValue;

            // Only the first matching item is considered, so the order of latestUpdates decides
            // which update is compared.
            var latestUpdateItem = latestUpdates != null ? latestUpdates.Where(u => u.IsDatabaseUpdateFor(database.DatabaseInfo)).FirstOrDefault() : null;
            if (latestUpdateItem != null)
            {
                var useInterimDb = useInterim && latestUpdateItem.IsInterimDatabaseAvailable;
                latestDbDateTime = useInterimDb ? latestUpdateItem.InterimDatabaseTimestamp : latestUpdateItem.Timestamp;

                _log.InfoFormat("{0} database is available to install. Interim={1}. Timestamp={2}", latestUpdateItem.DatabaseCode, useInterimDb, latestDbDateTime.ToString("u", CultureInfo.InvariantCulture));

                // A null DatabaseDate counts as older than anything, so a database with no date
                // always gets install info.
                if (database.DatabaseDate == null || latestDbDateTime > database.DatabaseDate)
                {
                    // An installed but undated database is logged as an error, yet install info is
                    // still produced below.
                    if (database.IsInstalled && database.DatabaseDate == null)
                    {
                        _log.ErrorFormat("{0} database is installed but has an invalid timestamp", database.DatabaseInfo.Code);
                    }
                    else
                    {
                        _log.InfoFormat("{0}{1} database is {2}",
                            database.DatabaseDate != null ? "Installed " : string.Empty,
                            database.DatabaseInfo.Code,
                            database.DatabaseDate != null ? string.Format("older than the latest available ({0})", database.DatabaseDate.ToString()) : "not installed");
                    }

                    // ToArray materialises the file list here, so later reads of Files do not
                    // re-run the Select.
                    databaseInstallInfo = new DatabaseInstallInfo()
                    {
                        Timestamp = latestDbDateTime,
                        Files = (useInterimDb ? latestUpdateItem.InterimDatabaseFilenames : latestUpdateItem.DatabaseFilenames).Select(f =>
                            {
                                return new DatabaseFileInfo()
                                {
                                    Filename = f,
                                    // Only specify the timestamp for the control file(s) as it's the last to be copied
                                    // and that is enough to determine whether the database has been downloaded yet
                                    Timestamp = IsDatabaseControlFile(f) ? latestDbDateTime : (DateTime?)null
                                };
                            }).ToArray()
                    };

                }
                else
                {
                    _log.InfoFormat("{0} database is installed and up-to-date. Timestamp={1}", database.DatabaseInfo.Code, database.DatabaseDate != null ? database.DatabaseDate.Value.ToString("u", CultureInfo.InvariantCulture) : "");
                }
            }

            return databaseInstallInfo != null;
        }

        /// <summary>
        /// Returns the quick updates this database still needs, stamped at or after startDate and
        /// sorted oldest first. For multi-country databases, an update is dropped when its country
        /// is not licensed for the database type or not configured for this database code.
        /// Single-country databases skip that check. A null list yields an empty sequence. Example:
        /// items on days 3, 1 and 5 with startDate day 2 give days 3 and 5, in that order.
        /// </summary>
        protected IEnumerable<IUpdateItem> GetPendingDatabaseUpdates(IEnumerable<IUpdateItem> latestUpdates, DateTime startDate, DatabaseInfo databaseInfo, bool includeVolumesUpdates)
        {
            if (latestUpdates == null)
            {
                return Enumerable.Empty<IUpdateItem>();
            }

            // ToList runs the licence and configuration checks once, so the logged Count matches
            // the returned list.
            var outstandingUpdates = latestUpdates
              .Where(u => u.Timestamp >= startDate && u.IsDatabaseQuickUpdate(databaseInfo, includeVolumesUpdates))
              .Where(u => !(databaseInfo.Country.MultiCountry && (!_licenceManager.IsLicencedCountry(databaseInfo.Type, u.CountryCode) ||
                                                                    !_configurationManger.IsCountryConfiguredForDatabase(
                                                                        u.CountryCode, databaseInfo.Code))))
              .OrderBy((u) => u.Timestamp)
              .ToList();

            _log.DebugFormat("Found {0} available update(s) for {1}", outstandingUpdates.Count, databaseInfo.Code);

            return outstandingUpdates;
        }

        /// <summary>
        /// Adds a download for each file that is absent from targetDirectory, or whose on-disk UTC
        /// write time differs from its expected timestamp. A file with no expected timestamp is
        /// skipped whenever any copy exists. If nothing needs downloading, no trigger is built and
        /// false is returned.
        /// </summary>
        protected bool CreateDownloadTrigger(string triggerName, JobKey parentJobKey, JobKey downloadJobKey, string databaseCode, IEnumerable<DatabaseFileInfo> sourceFiles, string targetDirectory, int priority, out ITrigger trigger)
        {
            trigger = null;

            var downloads = new List<FileDownload.FileDownload>();

            foreach (var file in sourceFiles)
            {
                // Only the file name is kept, so source files with the same name in different
                // folders map to the same target path.
                var filename = Path.GetFileName(file.Filename);
                var targetPath = Path.Combine(targetDirectory, filename);
                if (File.Exists(targetPath))
                {
                    if (file.Timestamp == null || File.GetLastWriteTimeUtc(targetPath) == file.Timestamp.Value)
                    {
                        // No need to download file as it already exists and has the correct timestamp
                        continue;
                    }
                }

                // Source paths go through ReplaceSourcePath; destinations stay inside
                // targetDirectory.
                downloads.Add(new FileDownload.FileDownload() { SourcePath = ReplaceSourcePath(file.Filename), DestinationPath = targetPath });
            }

            if (downloads.Any())
            {
                // The trigger is grouped under the database code, bound to the given download job,
                // and set to fire at once at the given priority.
                trigger = TriggerBuilder.Create()
                    .WithIdentity(triggerName, databaseCode)
                    .WithPriority(priority)
                    .ForJob(downloadJobKey)
                    .StartNow()
                    .Build();

                // The download list is stored as an array under the literal key
                // File.Download.List, not under FileDownloadKey, which holds a job key instead.
                trigger.JobDataMap.Put("File.Download.List", downloads.ToArray());
                trigger.JobDataMap.Put(ParentJobKey, parentJobKey);

                _log.DebugFormat("Created trigger {0}", trigger.Key.ToString());
            }

            return trigger != null;
        }

        /// <summary>
        /// Resolves each file first at its listed path, then by name in targetDirectory. Returns
        /// false at the first file found in neither place, or whose UTC write time differs from a
        /// set timestamp; files without a timestamp are not date-checked. Only when every file
        /// passes is the trigger created and filled under BaseInstallJob's keys.
        /// </summary>
        protected bool CreateInstallTrigger(IScheduler scheduler, string triggerName, JobKey parentJobKey, JobKey installJobKey, string databaseCode, IEnumerable<DatabaseFileInfo> sourceFiles, string targetDirectory, int priority, bool archiveFiles, bool isAutoInstall, out ITrigger trigger)
        {
            trigger = null;

            var targetPaths = new List<string>();

            foreach (var file in sourceFiles)
            {
                var sourcePath = file.Filename;
                // Check whether the file exists in the download directory, if not it'll be in the target directory
                if (!File.Exists(sourcePath))
                {
                    sourcePath = Path.Combine(targetDirectory, Path.GetFileName(file.Filename));
                    if (!File.Exists(sourcePath))
                    {
                        _log.ErrorFormat("Cannot create install trigger as file {0} does not exist", sourcePath);
                        return false;
                    }
                }

                if (file.Timestamp != null)
                {
                    // Exact equality is required, so any difference in write time rejects the
                    // file.
                    if (File.GetLastWriteTimeUtc(sourcePath) != file.Timestamp.Value)
                    {
                        _log.ErrorFormat("Cannot create install trigger as file {0} has an incorrect timestamp, expected {1} but actual {2}", sourcePath, file.Timestamp.Value.ToString(), File.GetLastWriteTimeUtc(sourcePath).ToString());
                        return false;
                    }
                }

                // The install job receives the resolved path, not the name from the update item.
                targetPaths.Add(sourcePath);
            }

            trigger = scheduler.CreatePriorityTrigger(new TriggerKey(triggerName, databaseCode), installJobKey, priority);
            trigger.JobDataMap.Put(BaseInstallJob.DatabaseName, databaseCode);
            trigger.JobDataMap.Put(BaseInstallJob.InstallDirectory, targetDirectory);
            trigger.JobDataMap.Put(BaseInstallJob.InstallFiles, targetPaths.ToArray());
            trigger.JobDataMap.Put(BaseInstallJob.ArchiveFiles, archiveFiles);
            trigger.JobDataMap.Put(BaseInstallJob.AutoInstall, isAutoInstall);
            trigger.JobDataMap.Put(ParentJobKey, parentJobKey);

            _log.DebugFormat("Created trigger {0}", trigger.Key.ToString());

            return true;
        }

        // Redirect the source path to the remote status location when a replacement path is configured
        protected string ReplaceSourcePath(string path)
        {
            var replacePath = _configurationManger.SystemConfiguration.ReplaceRemoteStatusUpdatePath;
            // The prefix test ignores case. Regex.Escape makes the configured path match
            // literally, and Regex.Replace rewrites every occurrence of it in the path. Example:
            // prefix X:\old with RemoteStatusPath Y:\new turns x:\OLD\db\a.cfg into
            // Y:\new\db\a.cfg.
            if (!string.IsNullOrEmpty(replacePath) && path.StartsWith(replacePath, StringComparison.OrdinalIgnoreCase))
            {
                return Regex.Replace(path, Regex.Escape(replacePath), _configurationManger.SystemConfiguration.RemoteStatusPath, RegexOptions.IgnoreCase);
            }

            return path;
        }

        /// <summary>
        /// A null job detail is ignored. Otherwise the current trigger entry is always removed.
        /// clearError sets the error to NoError. clearUpdate passes null so the status drops its
        /// update; without it, the existing update is passed back in with the new state.
        /// </summary>
        public static void ResetStatus(IJobDetail statusJobDetail, DatabaseUpdateState state, bool clearError = true, bool clearUpdate = true)
        {
            if (statusJobDetail != null)
            {
                statusJobDetail.JobDataMap.Remove(CurrentTrigger);

                var status = GetCurrentStatus(statusJobDetail);

                if (clearError)
                {
                    status.Error = ErrorCode.NoError;
                }

                status.UpdateState(state, clearUpdate ? null : status.Update);
            }
        }

        /// <summary>
        /// Stores a new status in the Initialising state for the database, along with the
        /// file-download job key and the user configuration. GetCurrentStatus later reads the
        /// status stored here.
        /// </summary>
        protected static void InitialiseJob(IJobDetail job, DatabaseConfiguration databaseConfig, JobKey fileDownloadJobKey, Shared.Database database)
        {
            var status = new DatabaseStatus()
            {
                State = DatabaseUpdateState.Initialising,
                Database = database
            };

            job.JobDataMap.Put(CurrentStatus, status);
            job.JobDataMap.Put(FileDownloadKey, fileDownloadJobKey);
            SetConfiguration(job, databaseConfig);
        }

        /// <summary>
        /// Does nothing if any argument is null. If the database is installed but reports no date,
        /// Refresh is called before the values are read. IsInstalled is queried again after that
        /// rather than reusing the first answer. UpdatesAvailable is true only when the controller
        /// has updates and one of them is a database update for this database.
        /// </summary>
        public static void UpdateDatabaseState(Shared.Database database, IDatabaseManager databaseManager, IServiceJobController serviceJobController)
        {
            if (database != null && databaseManager != null && serviceJobController != null)
            {
                var code = database.DatabaseInfo.Code;

                if (databaseManager.IsInstalled(code))
                {
                    // Refresh the database to ensure the status is up-to-date
                    if (databaseManager.GetDatabaseDate(code) == null)
                    {
                        databaseManager.Refresh(code);
                    }
                }

                database.IsInstalled = databaseManager.IsInstalled(code);

                database.DatabaseDate = databaseManager.GetDatabaseDate(code);
                database.DatabaseCutOffDate = databaseManager.GetCutOffDate(code);
                database.LastInstalledUpdateDate = databaseManager.GetLastUpdateDate(code);

                database.UpdatesAvailable = serviceJobController.HasUpdates ? serviceJobController.Updates.Any(u => u.IsDatabaseUpdateFor(database.DatabaseInfo)) : false;
            }
        }

        public static JobKey GetParentJobKey(ITrigger trigger)
        {
            // The as cast gives null when the entry holds something other than a JobKey.
            return trigger.JobDataMap[ParentJobKey] as JobKey;
        }

        public static ITrigger GetCurrentTrigger(IJobDetail job)
        {
            return job.JobDataMap[CurrentTrigger] as ITrigger;
        }

        public static DatabaseStatus GetCurrentStatus(IJobDetail job)
        {
            return job.JobDataMap.GetValue<DatabaseStatus>(CurrentStatus);
        }

        /// <summary>
        /// Example: root D:\Data, code ABC and any timestamp on a given day give D:\Data\ABC\
        /// followed by that day's yyyyMMdd. Every timestamp on the same calendar day maps to one
        /// folder. Invariant culture keeps the digits fixed whatever the locale.
        /// </summary>
        protected static string GetDatabaseTargetDirectory(string rootDirectory, string databaseCode, DateTime databaseTimestamp)
        {
            return Path.Combine(rootDirectory, databaseCode, databaseTimestamp.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        protected DatabaseUpdate ConvertToDatabaseUpdate(string databaseCode, IUpdateItem updateItem)
        {
            return updateItem.ToDatabaseUpdate(databaseCode, _configurationManger.CountryManager);
        }

        public static void SetConfiguration(IJobDetail job, DatabaseConfiguration databaseConfig)
        {
            job.JobDataMap.Put(UserDatabaseConfig, databaseConfig);
        }

        /// <summary>
        /// Matches on file name alone, ignoring case, so the file qualifies in any folder. It is
        /// the only file that NewerDatabaseIsAvailable gives a timestamp.
        /// </summary>
        protected static bool IsDatabaseControlFile(string filename)
        {
            return Path.GetFileName(filename).Equals(@"JATODATA.CFG", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null Timestamp means an existing copy is accepted without a date check, both when
        /// building downloads and when building installs.
        /// </summary>
        protected class DatabaseFileInfo
        {
            public string Filename
            {
                get;
                set;
            }

            public DateTime? Timestamp
            {
                get;
                set;
            }
        }

        protected class DatabaseInstallInfo
        {
            public DateTime Timestamp
            {
                get;
                set;
            }

            public IEnumerable<DatabaseFileInfo> Files
            {
                get;
                set;
            }
        }
    }
}
