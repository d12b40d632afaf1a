/*
 * Runs one database install as a one-shot Quartz listener: Start attaches this listener to the
 * install job and schedules a trigger whose group is the database code, and both callbacks ignore
 * triggers from other groups. Each run reports InstallingScheduled; success reports
 * InstallingCompleted and reloads the install flag and dates from the database manager, while a
 * failure past its retries records an error code and may delete the install files. Either way the
 * status ends at StalledScheduledToUpdate and the listener removes itself.
 */
using System;
using EVVOTIA.V5.DataUpdate.Service.Controller;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Shared;
using log4net;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Controller.Workflow
{
    public class InstallDatabaseJobWorkflow : JobListenerSupport
    {
        /// <summary>
        /// Owned by this workflow and passed to every StatusUpdate handler; handlers receive the
        /// same instance each time.
        /// </summary>
        private readonly DatabaseStatus _databaseStatus = new DatabaseStatus();
        private readonly IJobRetryStrategy _jobRetryStrategy;
        private readonly IScheduler _scheduler;
        private readonly IDatabaseManager _databaseManager;
        private readonly JobKey _installJobKey;
        private static readonly ILog _log = LogManager.GetLogger(typeof(InstallDatabaseJobWorkflow));

        public event Action<DatabaseStatus> StatusUpdate;

        public InstallDatabaseJobWorkflow(IScheduler scheduler, IJobRetryStrategy jobRetryStrategy,
                                          IDatabaseManager databaseManager, JobKey installJobKey, Shared.Database database)
        {
            _scheduler = scheduler;
            _jobRetryStrategy = jobRetryStrategy;
            _databaseManager = databaseManager;
            _installJobKey = installJobKey;

            _databaseStatus.Database = database;
        }

        public void Start(string databaseFilePath)
        {
            // Notify in-progress every time this job is executed
            _scheduler.ListenerManager.AddJobListener(this, KeyMatcher<JobKey>.KeyEquals(_installJobKey));

            // Trigger install database job
            var installDatabaseTrigger = TriggerBuilder.Create()
                                            .WithIdentity(_installJobKey.Name, _databaseStatus.Database.DatabaseInfo.Code)
                                            .WithPriority(BaseInstallJob.Priority)
                                            .ForJob(_installJobKey)
                                            .StartNow()
                                            .Build();
            // Install.Directory is read back through MergedJobDataMap when a failed install's
            // files are deleted.
            installDatabaseTrigger.JobDataMap.Put("Database.Name", _databaseStatus.Database.DatabaseInfo.Code);
            installDatabaseTrigger.JobDataMap.Put("Install.Directory", databaseFilePath);
            installDatabaseTrigger.JobDataMap.Put("Archive.Files", true);
            // The listener is added above before this call so the first execution is already
            // observed.
            _scheduler.ScheduleJob(installDatabaseTrigger).GetAwaiter().GetResult();
        }
        public override async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
        {                                    
            // The listener matches the install job for any database, so the trigger group, set to
            // the database code in Start, picks out this workflow's runs.
            if (context.Trigger.Key.Group != _databaseStatus.Database.DatabaseInfo.Code)
            {
                return;
            }

            _databaseStatus.UpdateState(DatabaseUpdateState.InstallingScheduled);
            // Clearing the error here means a retried run starts without the previous attempt's
            // code.
            _databaseStatus.Error = ErrorCode.NoError;
            InvokeStatusUpdateEvent();
        }
        public override async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
        {            
            if (context.Trigger.Key.Group != _databaseStatus.Database.DatabaseInfo.Code)
            {
                return;
            }

            if (jobException != null)
            {
                _log.Error(string.Format("Job {0} failed.", context.JobDetail.Key), jobException);

                if (_jobRetryStrategy.ShouldRetry(context))
                {                    
                    var trigger = _jobRetryStrategy.GetTrigger(context);
                    // On retry the listener stays attached and the state is left as is; the next
                    // run raises InstallingScheduled again.
                    context.Scheduler.RescheduleJob(context.Trigger.Key, trigger).GetAwaiter().GetResult();
                    return;
                }
                else
                {
                    // Retries are used up: the error is recorded but no event is raised yet; the
                    // shared steps below report it.
                    _databaseStatus.Error = ResolveErrorMessage(jobException);

                    if (_databaseStatus.Error.HasDatabaseInstallError())
                    {
                        DeleteCorruptedFiles(context.MergedJobDataMap["Install.Directory"].ToString());
                    }
                }
            }
            else
            {
                // Success is reported first, then the database facts are reloaded from the manager
                // before the final state goes out.
                _databaseStatus.UpdateState(DatabaseUpdateState.InstallingCompleted);
                InvokeStatusUpdateEvent();                

                // Set sales code as installed
                _databaseStatus.Database.IsInstalled = _databaseManager.IsInstalled(_databaseStatus.Database.DatabaseInfo.Code);
                // Get the current database version
                _databaseStatus.Database.DatabaseDate = _databaseManager.GetDatabaseDate(_databaseStatus.Database.DatabaseInfo.Code);
                // Get the database cut off date
                _databaseStatus.Database.DatabaseCutOffDate = _databaseManager.GetCutOffDate(_databaseStatus.Database.DatabaseInfo.Code);
                // Get the current update version
                _databaseStatus.Database.LastInstalledUpdateDate = _databaseManager.GetLastUpdateDate(_databaseStatus.Database.DatabaseInfo.Code);
            }

            // Both the success path and the exhausted-retry path end here, so the final state is
            // StalledScheduledToUpdate either way.
            _databaseStatus.UpdateState(DatabaseUpdateState.StalledScheduledToUpdate);
            InvokeStatusUpdateEvent();

            // Flag errors only if the install completed & database has error
            if (_databaseManager.IsInstalled(_databaseStatus.Database.DatabaseInfo.Code) && _databaseStatus.HasError)
            {                
                // If the manager reports the database installed while the status has an error, the
                // specific code is replaced by DatabaseInstallCompletedWithErrors and a further
                // event is raised.
                _databaseStatus.Error = ErrorCode.DatabaseInstallCompletedWithErrors;
                InvokeStatusUpdateEvent();
            }


            // Removing the listener by Name ends the workflow; later runs of the install job for
            // this database are no longer reported.
            _scheduler.ListenerManager.RemoveJobListener(Name);
        }

        private static void DeleteCorruptedFiles(string dirName)
        {
            // Same deletion as in DatabaseJobListener: a missing directory is skipped, only
            // top-level files are removed, and each failure is logged while the rest are still
            // tried.
            if (System.IO.Directory.Exists(dirName))
            {
                foreach (string file in System.IO.Directory.EnumerateFiles(dirName))
                {
                    try
                    {
                        System.IO.File.Delete(file);
                        _log.InfoFormat("Deleted the Corrupted Database file {0}", file);
                    }
                    catch (Exception delExError)
                    {
                        _log.Warn(string.Format("Failed to delete the Corrupted Database files {0}", file), delExError);
                    }
                }
            }
        }
        private void InvokeStatusUpdateEvent()
        {
            // Copied to a local so an unsubscribe between the check and the call cannot lead to a
            // null call.
            var handler = StatusUpdate;
            if (handler != null)
            {
                handler(_databaseStatus);
            }
        }

        public override string Name
        {
            get
            {
                // Combines database code and class name, so it differs per database and per
                // workflow type; RemoveJobListener relies on it.
                return string.Format("{0}.{1}", _databaseStatus.Database.DatabaseInfo.Code, GetType().Name);
            }
        }

        private ErrorCode ResolveErrorMessage(JobExecutionException jobException)
        {
            if (jobException != null && jobException.InnerException != null)
            {
                unchecked
                {
                    // HResults are compared as uint inside unchecked against the hex codes;
                    // anything unlisted, or no inner exception, gives DatabaseInstallFailed.
                    switch ((uint) jobException.InnerException.HResult)
                    {
                        case (uint) 0x80040202:
                            return ErrorCode.PremarkFailedServiceUnavailable;
                        case (uint) 0x80040201:
                            return ErrorCode.PremarkFailedServerNotAvailable;
                        case (uint) 0x80040204:
                            return ErrorCode.InstallFailedServiceUnavailable;
                    }
                }
            }

            return ErrorCode.DatabaseInstallFailed; 
        }
    }
}
