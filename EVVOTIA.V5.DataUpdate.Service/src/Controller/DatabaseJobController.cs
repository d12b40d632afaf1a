/*
 * Keeps one DatabaseInstanceJobController per configured database and drives them through the
 * Quartz scheduler. Start stores three shared durable jobs (database install, update install,
 * premark), then a background task adds every database from the user configuration. Add checks for
 * duplicates and licensing, keeps the controller, forwards its status events, and turns its
 * download and install schedules into cron-triggered start/stop jobs whose triggers are grouped
 * under the database code. Update and Remove delete those triggers by group before rescheduling or
 * disposing. Service status events record a licence error and later restart the whole set with
 * Stop then Start.
 */
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Quartz;
using Quartz.Impl.Matchers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    public class DatabaseJobController : IDatabaseJobController
    {
        /// <summary>
        /// One logger shared by every instance of the controller.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(DatabaseJobController));

        private readonly IScheduler _scheduler;
        private readonly IConfigurationManager _configManager;
        private readonly IServiceJobController _serviceJobController;
        private readonly IDatabaseManager _databaseManager;
        private readonly IJobRetryStrategy _jobRetryStrategy;
        private readonly ILicenceManager _licenceManager;

        /// <summary>
        /// These are null until Start runs, and Add hands them to each new per-database controller,
        /// so databases added before Start get null keys.
        /// </summary>
        private JobKey _installDatabaseJobKey;
        private JobKey _installUpdateJobKey;
        private JobKey _premarkDatabaseJobKey;

        /// <summary>
        /// Set by Start and cleared by Stop; Started blocks on it so callers never see a
        /// half-populated instance set.
        /// </summary>
        private Task _startingTask;
        /// <summary>
        /// Volatile because the background start task writes it while other threads read it through
        /// Started.
        /// </summary>
        private volatile bool _started = false;

        /// <summary>
        /// Becomes true when a service status pairs an error with an invalid licence; the next
        /// qualifying status clears it and restarts everything.
        /// </summary>
        private bool _licenceError;

        public bool Started
        {
            get
            {
                // Waiting here makes Started report true only after every configured database has
                // been added; if the start task threw, Wait rethrows it as an AggregateException.
                if (_startingTask != null && !_startingTask.IsCompleted)
                {
                    _startingTask.Wait();
                }
                return _started;
            }
        }

        public event Action<DatabaseStatus> StatusUpdate;

        /// <summary>
        /// Keyed by the database Id with case-insensitive comparison, so "ABC" and "abc" address
        /// the same instance.
        /// </summary>
        private ConcurrentDictionary<string, DatabaseInstanceJobController> _dbInstances = new ConcurrentDictionary<string, DatabaseInstanceJobController>(StringComparer.OrdinalIgnoreCase);

        public DatabaseJobController(IScheduler scheduler, 
            IConfigurationManager configManager, 
            IServiceJobController serviceJobController, 
            IDatabaseManager databaseManager, 
            IJobRetryStrategy jobRetryStrategy,
            ILicenceManager licenceManager)
        {
            Throw.IfNull(scheduler, "scheduler");
            Throw.IfNull(configManager, "configManager");
            Throw.IfNull(serviceJobController, "serviceJobController");
            Throw.IfNull(databaseManager, "databaseManager");
            Throw.IfNull(jobRetryStrategy, "jobRetryStrategy");
            Throw.IfNull(licenceManager, "licenceManager");

            _scheduler = scheduler;
            _configManager = configManager;
            _serviceJobController = serviceJobController;
            // Subscribing in the constructor lets licence errors be recorded from the first
            // service status onwards, even before Start.
            _serviceJobController.ServiceStatusUpdate += OnServiceStatusUpdate;
            _databaseManager = databaseManager;
            _jobRetryStrategy = jobRetryStrategy;
            _licenceManager = licenceManager;
        }

        public void Start()
        {
            // During an unfinished start this blocks until that start completes and then returns,
            // so a second Start never registers the jobs twice.
            if (Started) { return; }

            //Set up install jobs
            _installDatabaseJobKey = new JobKey("Database Install");
            IJobDetail installDatabaseJob = JobBuilder.Create<InstallDatabaseJob>().WithIdentity(_installDatabaseJobKey).StoreDurably().Build();
            // Replace is true so a Start after Stop overwrites the stored definition instead of
            // failing on the existing key; StoreDurably is needed because Quartz rejects a job
            // added without a trigger unless it is durable.
            _scheduler.AddJob(installDatabaseJob, true).GetAwaiter().GetResult();

            _installUpdateJobKey = new JobKey("Database Update Install");
            IJobDetail installUpdateJob = JobBuilder.Create<InstallDatabaseUpdateJob>().WithIdentity(_installUpdateJobKey).StoreDurably().Build();
            _scheduler.AddJob(installUpdateJob, true).GetAwaiter().GetResult();

            _premarkDatabaseJobKey = new JobKey("Premark Database");
            IJobDetail preMarkDatabaseJob = JobBuilder.Create<PremarkDatabaseJob>().WithIdentity(_premarkDatabaseJobKey).StoreDurably().Build();
            _scheduler.AddJob(preMarkDatabaseJob, true).GetAwaiter().GetResult();

            // The databases are added off the calling thread so Start returns at once; _started
            // only becomes true after the last Add.
            _startingTask = Task.Factory.StartNew(() =>
            {
                _configManager.UserConfiguration.Databases.ForEach(d => {
                    Add(d);
                });

                _started = true;
            });
        }

        public void Stop()
        {
            if(_startingTask != null)
            {
                try
                {
                    // A failed start is logged and swallowed so Stop can still remove whatever
                    // instances were added.
                    _startingTask.Wait();
                }
                catch (AggregateException ae)
                {
                    _log.Error("Starting task failed", ae);
                }
                _startingTask.Dispose();
                _startingTask = null;
            }

            // The keys are copied to a list first so removal works over a fixed snapshot while the
            // dictionary shrinks.
            _dbInstances.Keys.ToList().ForEach(d => Remove(d));
            _started = false;
        }

        public bool Add(DatabaseConfiguration userDbConfig)
        {
            // Duplicate and unlicensed databases are skipped with a warning and false; TryAdd
            // below still returns false silently if a concurrent Add wins the same Id.
            if(Exists(userDbConfig.Id))
            {
                _log.WarnFormat("Unable to add database instance {0} as it already exists", userDbConfig.Id);
                return false;
            }

            if(!_licenceManager.IsDatabaseLicensed(userDbConfig.Id))
            {
                _log.WarnFormat("Unable to add database instance {0} as it is not licensed", userDbConfig.Id);
                return false;
            }

            var dbInstanceController = new DatabaseInstanceJobController(userDbConfig, _installDatabaseJobKey, _installUpdateJobKey, _premarkDatabaseJobKey, _scheduler, _serviceJobController, _databaseManager, _jobRetryStrategy, _licenceManager);
            if (_dbInstances.TryAdd(userDbConfig.Id, dbInstanceController))
            {
                // The initial status is raised before subscribing, so listeners receive the
                // starting state exactly once and then every later change.
                OnStatusUpdate(dbInstanceController.GetStatus());
                dbInstanceController.StatusUpdate += OnStatusUpdate;
                // Scheduling can start a download or install straight away (Immediate type, or
                // already inside a window), so the controller must be in the dictionary first.
                ScheduleJobs(userDbConfig);
                _log.DebugFormat("Added database instance {0}", userDbConfig.Id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: running work is stopped and the old triggers removed before the new
        /// configuration is applied and rescheduled, then paused update installs resume. An unknown
        /// Id returns false and is not added.
        /// </summary>
        public bool Update(DatabaseConfiguration userDbConfig)
        {
            var controller = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(userDbConfig.Id, out controller))
            {
                controller.StopDownload();
                controller.StopInstall();
                UnscheduleJobs(userDbConfig.Id);
                controller.UpdateConfiguration(userDbConfig);
                ScheduleJobs(userDbConfig);
                controller.ResumeInstallUpdates();
                _log.DebugFormat("Updated database instance {0}", userDbConfig.Id);
                return true;
            }
            return false;
        }

        public bool Remove(string databaseCode)
        {
            var dbInstanceController = default(DatabaseInstanceJobController);
            if (_dbInstances.TryRemove(databaseCode, out dbInstanceController))
            {
                // Unsubscribing first keeps statuses raised while the controller is torn down from
                // reaching StatusUpdate.
                dbInstanceController.StatusUpdate -= OnStatusUpdate;
                UnscheduleJobs(databaseCode);
                dbInstanceController.Dispose();
                _log.DebugFormat("Removed database instance {0}", databaseCode);
                return true;
            }
            _log.WarnFormat("Failed to remove database instance {0}", databaseCode);
            return false;
        }

        public bool Exists(string databaseCode)
        {
            return _dbInstances.ContainsKey(databaseCode);
        }

        private void UnscheduleJobs(string databaseCode)
        {
            // Every trigger made by CreateJob uses the database code as its group, so this removes
            // all start/stop triggers for that database and nothing else.
            var triggerKeys = _scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.GroupEquals(databaseCode)).GetAwaiter().GetResult();
            _scheduler.UnscheduleJobs(triggerKeys.ToList()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Immediate starts work now, Scheduled makes one start/stop cron pair per window, and any
        /// other type schedules nothing. If a window's next stop fires before its next start, the
        /// current time is inside the window, so work starts now: with start "22:00 daily" and stop
        /// "06:00 daily" at 23:00, the next stop is tomorrow 06:00 and the next start tomorrow
        /// 22:00, so 06:00 &lt; 22:00 and the download starts at once.
        /// </summary>
        private void ScheduleJobs(DatabaseConfiguration userDbConfig)
        {
            // Download
            var dbDownloadSchedule = userDbConfig.DownloadSchedule;
            switch (dbDownloadSchedule.Type)
            {
                case ScheduleConfiguration.ScheduleType.Immediate:
                    StartDownload(userDbConfig.Id);
                    break;
                case ScheduleConfiguration.ScheduleType.Scheduled:
                    foreach (var schedule in dbDownloadSchedule.Schedules)
                    {
                        var nextStartDateTime = CreateJob<StartDatabaseDownloadJob>("Start Download", userDbConfig.Id, schedule.Start, schedule.TimeZoneId, userDbConfig.Priority);
                        var nextEndDateTime = CreateJob<StopDatabaseDownloadJob>("Stop Download", userDbConfig.Id, schedule.End, schedule.TimeZoneId, userDbConfig.Priority);
                        if (nextEndDateTime < nextStartDateTime)
                        {
                            _log.InfoFormat("Starting download for {0}", userDbConfig.Id);
                            StartDownload(userDbConfig.Id);
                        }
                    }
                    break;
            }

            // Install
            var dbInstallSchedule = userDbConfig.InstallSchedule;
            switch (dbInstallSchedule.Type)
            {
                case ScheduleConfiguration.ScheduleType.Immediate:
                    StartInstall(userDbConfig.Id);
                    break;
                case ScheduleConfiguration.ScheduleType.Scheduled:
                    foreach (var schedule in dbInstallSchedule.Schedules)
                    {
                        var nextStartDateTime = CreateJob<StartDatabaseInstallJob>("Start Install", userDbConfig.Id, schedule.Start, schedule.TimeZoneId, userDbConfig.Priority);
                        var nextEndDateTime = CreateJob<StopDatabaseInstallJob>("Stop Install", userDbConfig.Id, schedule.End, schedule.TimeZoneId, userDbConfig.Priority);
                        if (nextEndDateTime < nextStartDateTime)
                        {
                            _log.InfoFormat("Starting install for {0}", userDbConfig.Id);
                            StartInstall(userDbConfig.Id);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the trigger's first fire time in local time, which ScheduleJobs compares between
        /// the start and stop jobs of a window.
        /// </summary>
        private DateTime CreateJob<T>(string name, string databaseCode, string cronExpression, string timeZoneId, DatabaseConfiguration.InstallPriority priority)
            where T : IJob
        {
            // The key is (name, database code), so every window of one database shares the same
            // job and only adds another trigger to it.
            var key = new JobKey(name, databaseCode);
            IJobDetail job = JobBuilder.Create<T>().WithIdentity(key).Build();
            // The database code travels in the job's data map under "Database.Name" and is handed
            // to the job when it fires.
            job.JobDataMap.Put("Database.Name", databaseCode);

            // Replace overwrites an existing job of the same key; the third argument lets this
            // non-durable job be stored before it has a trigger.
            _scheduler.AddJob(job, true, true).GetAwaiter().GetResult();

            var cronExprTimeZone = TimeZoneInfo.Local;
            // An empty id or one the system does not know leaves the local time zone in place; the
            // lookup error is only logged.
            if(!string.IsNullOrEmpty(timeZoneId))
            {
                try
                {
                    cronExprTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                }
                catch(Exception ex)
                {
                    _log.Error(ex);
                }
            }

            // Triggers are numbered by how many the job already has, so a database's second
            // download window gets "Start Download.1".
            var triggerIndex = _scheduler.GetTriggersOfJob(key).GetAwaiter().GetResult().Count;
            // The cast priority becomes the Quartz trigger priority, which decides which trigger
            // fires first when several are due at the same moment.
            var trigger = TriggerBuilder.Create().WithIdentity(String.Format("{0}.{1}", name, triggerIndex), databaseCode).
                WithCronSchedule(cronExpression, x => x.InTimeZone(cronExprTimeZone)).
                WithPriority((int)priority).
                ForJob(job).
                Build();

            var firstFireTime = _scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
            _log.DebugFormat("{0} job will next run at {1}", job.Key, firstFireTime.LocalDateTime.ToString());
            return firstFireTime.LocalDateTime;
        }

        #region Job Methods

        /// <summary>
        /// Each job method only forwards to the controller for the code: false means the code is
        /// not registered, true means the call was handed on, not that the work succeeded.
        /// </summary>
        public bool StartDownload(string databaseCode)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.StartDownload();
                return true;
            }
            return false;
        }

        public bool StopDownload(string databaseCode)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.StopDownload();
                return true;
            }
            return false;
        }

        public bool StartInstall(string databaseCode)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.StartInstall();
                return true;
            }
            return false;
        }

        public bool StopInstall(string databaseCode)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.StopInstall();
                return true;
            }
            return false;
        }

        public bool InstallUpdates(string databaseCode, IEnumerable<DatabaseUpdateFileInfo> updateFiles)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.InstallUpdates(updateFiles);
                return true;
            }
            return false;
        }

        public bool InstallDatabase(string databaseCode, string databaseFilePath)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.InstallDatabase(databaseFilePath);
                return true;
            }
            return false;
        }

        public bool UninstallDatabase(string databaseCode, bool backupUserData)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.UninstallDatabase(backupUserData);
                return true;
            }
            return false;
        }

        public bool PremarkDatabase(string databaseCode)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.PremarkDatabase();
                return true;
            }
            return false;
        }

        public bool ImportUserData(string databaseCode, UserDataType dataType, string importFilename, bool overwriteExisting, IEnumerable<DatabaseUserDataItem> importItems)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.ImportUserData(dataType, importFilename, overwriteExisting, importItems);
                return true;
            }
            return false;
        }

        public bool ExportUserData(string databaseCode, UserDataType dataType, string exportFilename, IEnumerable<DatabaseUserDataItem> exportItems)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.ExportUserData(dataType, exportFilename, exportItems);
                return true;
            }
            return false;
        }

        public bool DeleteUserData(string databaseCode, UserDataType dataType, IEnumerable<DatabaseUserDataItem> deleteItems)
        {
            var dbInstance = default(DatabaseInstanceJobController);
            if (_dbInstances.TryGetValue(databaseCode, out dbInstance))
            {
                dbInstance.DeleteUserData(dataType, deleteItems);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lazily evaluated: statuses are read only when the result is enumerated, over whatever
        /// instances the dictionary holds at that time.
        /// </summary>
        public IEnumerable<DatabaseStatus> GetStatus()
        {
            foreach (var dbInstance in _dbInstances.Values)
            {
                yield return dbInstance.GetStatus(true);
            }
        }

        #endregion

        private void OnStatusUpdate(DatabaseStatus databaseStatus)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot make it null.
            var status = StatusUpdate;
            if(status != null)
            {
                status(databaseStatus);
            }
        }

        private void OnServiceStatusUpdate(ServiceStatus serviceStatus)
        {
            // Only an error together with an invalid licence is recorded; this branch never
            // restarts anything.
            if(serviceStatus.HasError && !_licenceManager.IsLicenceValid())
            {
                _licenceError = true;
                return;
            }
            else if(_licenceError && Started && serviceStatus.State != ServiceUpdateState.Stopped)
            {
                // Stop waits for any pending start and removes every instance, then Start re-adds
                // the configured databases, re-checking each licence.
                _licenceError = false;
                _log.InfoFormat("Restarting as licence is invalid");
                Stop();
                Start();
            }
        }
    }
}
