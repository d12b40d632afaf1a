/*
 * Schedules a one-off uninstall job for one database and reports its progress as status events.
 * Start stores a durable job keyed by "UninstallDatabase" and the database code, registers this
 * object as its listener and fires it at once with the backup flag. JobToBeExecuted announces
 * Uninstalling. JobWasExecuted then either reschedules through the retry strategy or reports an
 * error code or Uninstalled, clearing install fields on the Database, and finally announces Ready.
 */
using log4net;
using System;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Controller.Workflow
{
	public class UninstallDatabaseJobWorkflow : JobListenerSupport
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(UninstallDatabaseJobWorkflow));

		public event Action<DatabaseStatus> StatusUpdate;

		private readonly IJobRetryStrategy _jobRetryStrategy;
		private readonly IScheduler _scheduler;
		private readonly DatabaseStatus _databaseStatus = new DatabaseStatus();

		public UninstallDatabaseJobWorkflow(IScheduler scheduler, IJobRetryStrategy jobRetryStrategy, Shared.Database database)
		{
			 _scheduler = scheduler;
			_jobRetryStrategy = jobRetryStrategy;
			_databaseStatus.Database = database;
		}

		public void Start(bool backupUserData)
		{
			string databaseCode = _databaseStatus.Database.DatabaseInfo.Code;
			JobKey jobKey = new JobKey("UninstallDatabase", databaseCode);
			IJobDetail jobDetail = JobBuilder
				.Create<UninstallDatabaseJob>()
				.WithIdentity(jobKey)
				.StoreDurably()
				.Build();
			// Passing true replaces a job already stored under this key, so repeated Start calls
			// reuse it.
			_scheduler.AddJob(jobDetail, true).GetAwaiter().GetResult();
			// The listener is added on each Start call, matched only to this job key.
			_scheduler.ListenerManager.AddJobListener(this, KeyMatcher<JobKey>.KeyEquals(jobKey));
			// No identity is given, so Quartz generates a trigger name; repeated starts do not
			// collide.
			ITrigger trigger = TriggerBuilder
				.Create()
				.WithPriority(UninstallDatabaseJob.Priority)
				.ForJob(jobKey)
				.StartNow()
				.Build();
			trigger.JobDataMap.Put("Database.Name", databaseCode);
			trigger.JobDataMap.Put("Backup.User.Data", backupUserData);
			_scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
		}

		private void InvokeStatusUpdateEvent()
		{
			Action<DatabaseStatus> statusUpdateEvent = StatusUpdate;

			if (statusUpdateEvent != null)
			{
				statusUpdateEvent(_databaseStatus);
			}
		}

		public override string Name
		{
			get
			{
				return string.Format("{0}.{1}", _databaseStatus.Database.DatabaseInfo.Code, GetType().Name);
			}
		}

		public override async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
		{
			_databaseStatus.UpdateState(DatabaseUpdateState.Uninstalling);
			_databaseStatus.Error = ErrorCode.NoError;
			InvokeStatusUpdateEvent();
		}
		
		public override async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
		{
			if (jobException != null)
			{
				_log.Error(string.Format("Job {0} failed.", context.JobDetail.Key.ToString()), jobException);
				// A retry replaces the trigger and returns before any event, leaving the
				// Uninstalling state visible.
				if (_jobRetryStrategy.ShouldRetry(context))
				{
					ITrigger newTrigger = _jobRetryStrategy.GetTrigger(context);
					context.Scheduler.RescheduleJob(context.Trigger.Key, newTrigger).GetAwaiter().GetResult();
					return;
				}
				_databaseStatus.Error = ResolveErrorMessage(jobException);
			}
			else {
				_databaseStatus.UpdateState(DatabaseUpdateState.Uninstalled);
				
				// On success the Database object held by the status is marked not installed and
				// its dates cleared, so subscribers see an empty database entry.
				_databaseStatus.Database.IsInstalled = false;
				_databaseStatus.Database.DatabaseDate = null;
				_databaseStatus.Database.DatabaseCutOffDate = null;
				_databaseStatus.Database.LastInstalledUpdateDate = null;
			}
			InvokeStatusUpdateEvent();
			_databaseStatus.UpdateState(DatabaseUpdateState.Ready);
			InvokeStatusUpdateEvent();
		}
	
		private ErrorCode ResolveErrorMessage(JobExecutionException jobException)
		{
			if (jobException != null && jobException.InnerException != null)
			{
				// The HResult is cast to uint so it compares with the unsigned hex constant; only
				// that code maps to DatabaseInUseError, and anything else, including a missing
				// inner exception, gives DatabaseUninstallError.
				uint code = (uint)jobException.InnerException.HResult;
				if (code == 0x80040204) // in use
				{
					return ErrorCode.DatabaseInUseError;
				}
			}

			return ErrorCode.DatabaseUninstallError;
		}
	}
}
