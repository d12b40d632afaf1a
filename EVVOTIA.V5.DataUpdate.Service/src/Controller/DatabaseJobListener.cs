/*
 * Quartz job listener that drives one database's job group. When a job tied to that group fails,
 * it either reschedules the failing trigger through the retry strategy or writes an error code
 * into the status kept by the database job. When the database job itself finishes, it schedules
 * the trigger that job stored as current, or marks the status complete once the listener is
 * disabled and nothing repeats. When another job runs under a trigger in this group, its matcher
 * is dropped and the parent job named on the trigger is fired, handing control back up the chain.
 */
using System;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Jobs;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Shared;
using log4net;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    public class DatabaseJobListener : JobListenerSupport
    {
        /// <summary>
        /// Key of the job that owns the status; its group decides which executions this listener
        /// reacts to, and the key also forms the listener Name.
        /// </summary>
        private readonly JobKey _databaseJobKey;
        private readonly IJobRetryStrategy _jobRetryStrategy;
        private static readonly ILog _log = LogManager.GetLogger(typeof (DatabaseJobListener));

        /// <summary>
        /// Raised with no arguments after status changes, so it carries no data about what changed.
        /// </summary>
        public event Action StatusUpdate;

        /// <summary>
        /// When false, the database job stops after its run unless the trigger it stored still
        /// targets itself; when true, whatever trigger it stored is scheduled.
        /// </summary>
        public bool Enabled { get; set; }

        public DatabaseJobListener(JobKey databaseJobKey, IJobRetryStrategy jobRetryStrategy)
        {
            _databaseJobKey = databaseJobKey;
            _jobRetryStrategy = jobRetryStrategy;
        }

        public override async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
        {
            if (jobException != null)
            {
                // A failure is handled only if the job or the trigger belongs to the database
                // group; failures from other groups return here before any of the chaining logic
                // below runs.
                if (!context.JobDetail.Key.Group.Equals(_databaseJobKey.Group) && !context.Trigger.Key.Group.Equals(_databaseJobKey.Group))
                {                    
                    return;
                }

                _log.Error(string.Format("Job {0} failed.", context.JobDetail.Key), jobException);

                // ShouldRetry also increments the retry count on the trigger, so it must run
                // before GetTrigger builds the replacement from that trigger.
                if (_jobRetryStrategy.ShouldRetry(context))
                {                    
                    var trigger = _jobRetryStrategy.GetTrigger(context);
                    // Rescheduling under the same trigger key replaces the failed trigger, and
                    // returning keeps the chaining logic below from running until the retry
                    // finishes.
                    context.Scheduler.RescheduleJob(context.Trigger.Key, trigger).GetAwaiter().GetResult();
                    return;
                }
                else
                {
                    // The status lives in the database job's data, not in the failing job's, so it
                    // is fetched through the scheduler by key even when a child job failed.
                    var databaseStatus = BaseDatabaseStatusJob.GetCurrentStatus(context.Scheduler.GetJobDetail(_databaseJobKey).GetAwaiter().GetResult());
                    databaseStatus.Error = ResolveErrorMessage(context, jobException);

                    // The directory comes from the merged data map, so it may be set on either the
                    // job or the trigger.
                    if (databaseStatus.Error.HasDatabaseInstallError())
                    {
                        DeleteCorruptedFiles(context.MergedJobDataMap["Install.Directory"].ToString());
                    }

                    // With StopAfterRetry the chain ends here: the state moves to
                    // StalledScheduledToUpdate while the pending update value is kept. Without it,
                    // control falls through below, so a failed job still advances or hands back to
                    // its parent like a successful one.
                    if (_jobRetryStrategy.ShouldStopAfterRetry(context))
                    {
                        _log.ErrorFormat("Instance {0} has failed", _databaseJobKey.Group);
                        databaseStatus.UpdateState(DatabaseUpdateState.StalledScheduledToUpdate, databaseStatus.Update);
                        InvokeStatusUpdateEvent();
                        return;
                    }
                    
                    InvokeStatusUpdateEvent();
                }                
            }
            
            // Only the database job itself reaches this branch; child jobs are handled by the
            // else-if below.
            if (context.JobDetail.Key.Equals(_databaseJobKey))
            {
                var nextTrigger = BaseDatabaseStatusJob.GetCurrentTrigger(context.JobDetail);

                //Check if current trigger should repeat the job
                var nextTriggerExist = nextTrigger != null && nextTrigger.JobKey.Equals(_databaseJobKey);

                if (Enabled || nextTriggerExist)
                {
                    if (nextTrigger != null)
                    {                        
                        // The stored trigger points at another job, so that job is added to this
                        // listener's matcher; otherwise its completion would not come back here to
                        // fire the parent.
                        if (!nextTriggerExist)
                        {
                            context.Scheduler.ListenerManager.AddJobListenerMatcher(Name, KeyMatcher<JobKey>.KeyEquals(nextTrigger.JobKey));
                        }

                        var triggerState = context.Scheduler.GetTriggerState(nextTrigger.Key).GetAwaiter().GetResult();    
                        // TriggerState.None means the scheduler holds no trigger with this key, so
                        // it is scheduled fresh; any other state means one exists and is replaced
                        // instead, since scheduling a duplicate key would fail.
                        if (triggerState != TriggerState.None)
                        {                            
                            _log.InfoFormat("Rescheduling trigger {0} as it already exists. Current state={1}", nextTrigger.Key, triggerState);
                            context.Scheduler.RescheduleJob(nextTrigger.Key, nextTrigger).GetAwaiter().GetResult();
                        }
                        else
                        {
                            _log.DebugFormat("Scheduling trigger {0}", nextTrigger.Key);
                            context.Scheduler.ScheduleJob(nextTrigger).GetAwaiter().GetResult();
                        }
                    }                                  
                }
                else
                {                    
                    // Disabled and nothing repeats: the status is marked Complete with the error
                    // cleared while the last update value is kept.
                    BaseDatabaseStatusJob.ResetStatus(context.JobDetail, DatabaseUpdateState.Complete, clearError: true, clearUpdate: false);                    
                    _log.DebugFormat("Stopped {0}", context.JobDetail.Key);
                }

                InvokeStatusUpdateEvent();
            }

            else if (context.Trigger.Key.Group.Equals(_databaseJobKey.Group))
            {
                // The matcher added when this child was chained is removed, so later runs of the
                // same job no longer reach this listener.
                context.Scheduler.ListenerManager.RemoveJobListenerMatcher(Name, KeyMatcher<JobKey>.KeyEquals(context.Trigger.JobKey));

                // A null parent key ends the chain here; otherwise the parent job is fired to run
                // now.
                var parentJobKey = BaseDatabaseStatusJob.GetParentJobKey(context.Trigger);
                if (parentJobKey != null)
                {
                    _log.DebugFormat("Triggering job {0}", parentJobKey);
                    context.Scheduler.TriggerJob(parentJobKey).GetAwaiter().GetResult();
                }
            }            
        }

        /// <summary>
        /// Delete files from directory
        /// </summary>
        /// <param name="dirName">Directory name</param>
        private static void DeleteCorruptedFiles(string dirName)
        {
            // A missing directory is skipped. Only files directly inside are removed, not
            // subdirectories; a file that fails to delete is logged as a warning and the loop goes
            // on with the rest.
            if (System.IO.Directory.Exists(dirName))
            {                
                foreach (string file in System.IO.Directory.EnumerateFiles(dirName))
                {
                    try
                    {
                        System.IO.File.Delete(file);
                        _log.InfoFormat("DB Job Listener - Deleted the Corrupted Database file {0}",file);
                    }
                    catch(Exception delExError)
                    {
                        _log.Warn(string.Format("DB Job Listener - Failed to delete the Corrupted Database files {0}",file), delExError);
                    }
                }
            }
        }


        /// <summary>
        /// Maps the failed job's type to an error code by exact type match, so a subclass of a
        /// listed job type falls through to the warning and NoError at the end.
        /// </summary>
        private ErrorCode ResolveErrorMessage(IJobExecutionContext context, JobExecutionException jobException)
        {
            if (context.JobDetail.JobType.Equals(typeof(DatabaseDownloadStatusJob)))
            {
                return ErrorCode.DatabaseDownloadFailed;
            }

            if (context.JobDetail.JobType.Equals(typeof(DatabaseInstallStatusJob)) || context.JobDetail.JobType.Equals(typeof(DatabaseUpdateInstallStatusJob)))
            {
                return ErrorCode.DatabaseInstallStatusFailed;
            }

            if (context.JobDetail.JobType.Equals(typeof (Jobs.FileDownload.FileDownloadJob)))
            {
                if (jobException != null && jobException.InnerException != null)
                {
                    // HResult is a signed int, so codes with the top bit set are negative; casting
                    // to uint inside unchecked lets them compare against the hex constants without
                    // overflow checks, e.g. an HResult of -1 becomes 0xFFFFFFFF.
                    unchecked
                    {
                        switch ((uint) jobException.InnerException.HResult)
                        {
                            case (uint) 0x80190191:
                            case (uint) 0x80200040:
                                return ErrorCode.DatabaseFileDownloadAuthenticationFailed;
                            case (uint) 0x80190197:
                            case (uint) 0x8020003F:
                                return ErrorCode.DatabaseFileDownloadFailedToAcquireClientTokenCertificateHandle;
                            case (uint) 0x80070070:
                                return ErrorCode.DatabaseFileDownloadAuthenticationFailedFileDeleted;
                        }
                    }
                }
                // No inner exception, or an unlisted HResult, gives the general download failure.
                return ErrorCode.DatabaseFileDownloadFailed;
            }

            if (context.JobDetail.JobType.Equals(typeof(InstallDatabaseJob)))
            {
                if (jobException != null && jobException.InnerException != null)
                {
                    unchecked
                    {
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

            if (context.JobDetail.JobType.Equals(typeof(InstallDatabaseUpdateJob)))
            {
                return ErrorCode.DatabaseUpdateInstallFailed;
            }

            if (context.JobDetail.JobType.Equals(typeof(PremarkDatabaseJob)))
            {
                return ErrorCode.DatabasePremarkFailed;                
            }

            // Unmapped job types report NoError, so a failure of such a job can leave no error
            // shown on the status.
            _log.WarnFormat("No error code defined for job {0}", context.JobDetail.Key);
            return ErrorCode.NoError;        
        }

        private void InvokeStatusUpdateEvent()
        {
            // The delegate is copied first so an unsubscribe on another thread between the check
            // and the call cannot leave a null handler.
            var handler = StatusUpdate;
            if (handler != null)
            {
                handler();
            }
        }

        public override string Name
        {
            get
            {
                // Derived from the database job key; AddJobListenerMatcher and
                // RemoveJobListenerMatcher above find this listener by it.
                return string.Format("{0}.Listener", _databaseJobKey);
            }
        }
    }
}
