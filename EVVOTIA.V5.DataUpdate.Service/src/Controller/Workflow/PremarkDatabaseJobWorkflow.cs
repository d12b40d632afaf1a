/*
 * Runs one database premark as a one-shot Quartz listener, following the same pattern as the
 * install workflow: Start attaches the listener to the premark job and schedules a trigger grouped
 * under the database code, and the callbacks only handle that group. Each run reports
 * PremarkingScheduled; success reports PremarkingCompleted and then StalledScheduledToUpdate, a
 * failure past its retries records DatabasePremarkFailed, and after either outcome the listener
 * removes itself.
 */
using System;
using EVVOTIA.V5.DataUpdate.Service.Controller;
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
    public class PremarkDatabaseJobWorkflow : JobListenerSupport
    {
        private readonly DatabaseStatus _databaseStatus = new DatabaseStatus();
        private readonly IJobRetryStrategy _jobRetryStrategy;
        private readonly IScheduler _scheduler;
        private readonly JobKey _premarkJobKey;
        private static readonly ILog _log = LogManager.GetLogger(typeof (PremarkDatabaseJobWorkflow));

        public event Action<DatabaseStatus> StatusUpdate;

        public PremarkDatabaseJobWorkflow(IScheduler scheduler, IJobRetryStrategy jobRetryStrategy, 
            JobKey premarkJobKey, Shared.Database database)
        {
            _scheduler = scheduler;
            _jobRetryStrategy = jobRetryStrategy;
            _premarkJobKey = premarkJobKey;
            _databaseStatus.Database = database;
        }

        public void Start()
        {
            // Notify premarking every time this job is executed
            _scheduler.ListenerManager.AddJobListener(this, KeyMatcher<JobKey>.KeyEquals(_premarkJobKey));

            // Trigger premark database job
            var premarkDatabaseTrigger = TriggerBuilder.Create()
                                            .WithIdentity(_premarkJobKey.Name, _databaseStatus.Database.DatabaseInfo.Code)
                                            .WithPriority(PremarkDatabaseJob.Priority)
                                            .ForJob(_premarkJobKey)
                                            .StartNow()
                                            .Build();
            premarkDatabaseTrigger.JobDataMap.Put("Database.Name", _databaseStatus.Database.DatabaseInfo.Code);
            // The listener is registered first so this run's callbacks are not missed; only
            // Database.Name is passed in the trigger data.
            _scheduler.ScheduleJob(premarkDatabaseTrigger).GetAwaiter().GetResult();
        }
        public override async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
        {                                    
            // Filters to this database's trigger group, since the listener matches the premark job
            // for every database.
            if (context.Trigger.Key.Group != _databaseStatus.Database.DatabaseInfo.Code)
            {
                return;
            }

            _databaseStatus.UpdateState(DatabaseUpdateState.PremarkingScheduled);
            // A retried run starts with the earlier error cleared.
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
                    context.Scheduler.RescheduleJob(context.Trigger.Key, trigger).GetAwaiter().GetResult();
                    // Returning keeps the listener attached for the retried run.
                    return;
                }
                else
                {
                    // Unlike install, a final failure leaves the state at PremarkingScheduled and
                    // only sets the error; no HResult mapping is done.
                    _databaseStatus.Error = ErrorCode.DatabasePremarkFailed;
                }
            }
            else
            {
                _databaseStatus.UpdateState(DatabaseUpdateState.PremarkingCompleted);
                InvokeStatusUpdateEvent();

                // Two events go out on success: PremarkingCompleted above, then
                // StalledScheduledToUpdate at the shared call below.
                _databaseStatus.UpdateState(DatabaseUpdateState.StalledScheduledToUpdate);
            }

            InvokeStatusUpdateEvent();
            // After this the workflow hears nothing more; a further premark needs Start to add the
            // listener again.
            _scheduler.ListenerManager.RemoveJobListener(Name);
        }

        private void InvokeStatusUpdateEvent()
        {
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
                // Same naming scheme as the install workflow, distinct per database and class, so
                // RemoveJobListener finds this instance.
                return string.Format("{0}.{1}", _databaseStatus.Database.DatabaseInfo.Code, GetType().Name);
            }
        }
    }
}
