/*
 * Schedules Quartz jobs that import, export or delete user data for one database and turns their
 * execution callbacks into status events. Each public call builds a trigger through
 * CreateJobTrigger, which registers a durable job keyed by operation name and database code on
 * first use and attaches a listener to that key. The trigger's JobDataMap carries the data type,
 * filename and items. When the job runs, JobToBeExecuted publishes an in-progress state, and
 * JobWasExecuted publishes a finished state or an error code and then Ready. A failed run may
 * instead be rescheduled by the retry strategy without any event.
 */
using log4net;
using System;
using EVVOTIA.V5.DataUpdate.Shared;
using System.Linq;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using System.Collections.Generic;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Controller.Workflow
{
	public class DatabaseUserDataJobWorkflow : JobListenerSupport
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(DatabaseUserDataJobWorkflow));

		public event Action<DatabaseStatus> StatusUpdate;

		private readonly IJobRetryStrategy _jobRetryStrategy;
		private readonly IScheduler _scheduler;
		/// <summary>
		/// One status object is reused for every event, so subscribers always receive the same
		/// instance with the latest values.
		/// </summary>
		private readonly DatabaseStatus _databaseStatus = new DatabaseStatus();

		public DatabaseUserDataJobWorkflow(IScheduler scheduler, IJobRetryStrategy jobRetryStrategy, Shared.Database database)
		{
			 _scheduler = scheduler;
			_jobRetryStrategy = jobRetryStrategy;
			_databaseStatus.Database = database;
		}

		public void Import(UserDataType dataType, string importFilename, bool overwriteExisting, IEnumerable<DatabaseUserDataItem> importItems)
		{
			// Only imports carry the overwrite flag, added on top of the entries set in
			// CreateJobTrigger.
			ITrigger trigger = CreateJobTrigger<ImportUserDataJob>("ImportUserData", dataType, importFilename, importItems);
			trigger.JobDataMap.Put("User.Data.Overwrite", overwriteExisting);
			// Blocks until the scheduler has stored the trigger; the job itself runs when the
			// scheduler fires it.
			_scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
		}

		public void Export(UserDataType dataType, string exportFilename, IEnumerable<DatabaseUserDataItem> exportItems)
		{
			ITrigger trigger = CreateJobTrigger<ExportUserDataJob>("ExportUserData", dataType, exportFilename, exportItems);
			_scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
		}

		public void Delete(UserDataType dataType, IEnumerable<DatabaseUserDataItem> deleteItems)
		{
			// Deletion has no file, so the filename entry is stored as null.
			ITrigger trigger = CreateJobTrigger<DeleteUserDataJob>("DeleteUserData", dataType, null, deleteItems);
			_scheduler.ScheduleJob(trigger).GetAwaiter().GetResult();
		}

		private ITrigger CreateJobTrigger<T>(string name, UserDataType dataType, string filename, IEnumerable<DatabaseUserDataItem> userDataItems) where T :IJob
		{
			// The database code is the group of both job and trigger keys, giving each database
			// its own "ImportUserData", "ExportUserData" and "DeleteUserData" jobs.
			string databaseCode = _databaseStatus.Database.DatabaseInfo.Code;
			JobKey jobKey = new JobKey(name, databaseCode);

			// The job and listener are set up only when this key is not yet stored; later calls
			// just add triggers to the existing job.
			if (_scheduler.CheckExists(jobKey).GetAwaiter().GetResult() == false)
			{
				// Durable storage keeps the job stored after its triggers are done, so later calls
				// can reuse the key.
				IJobDetail importJobDetail = JobBuilder
					.Create<T>()
					.WithIdentity(jobKey)
					.StoreDurably()
					.Build();
				_scheduler.AddJob(importJobDetail, true).GetAwaiter().GetResult();


				// The first job for this listener name adds this object with a matcher for the
				// key; later jobs add their key as an extra matcher, so one listener serves all
				// three operations of a database.
				if (!_scheduler.ListenerManager.GetJobListeners().Any(l => l.Name == Name))
				{
					_scheduler.ListenerManager.AddJobListener(this, KeyMatcher<JobKey>.KeyEquals(jobKey));
				}
				else if (_scheduler.ListenerManager.AddJobListenerMatcher(Name, KeyMatcher<JobKey>.KeyEquals(jobKey)) == false)
				{
					_log.ErrorFormat("Failed to add listener for job {0}", jobKey.ToString());
				}
			}

			// Counting the triggers now attached makes the name distinct from pending ones, e.g.
			// with one import pending the new trigger is "ImportUserData 1".
			int triggerCount = _scheduler.GetTriggersOfJob(jobKey).GetAwaiter().GetResult().Count;
			ITrigger trigger = TriggerBuilder
				.Create()
				.WithIdentity(string.Format("{0} {1}", name, triggerCount), databaseCode)
				.WithPriority(BaseUserDataJob.Priority)
				.ForJob(jobKey)
				.StartNow()
				.Build();

			trigger.JobDataMap.Put("Database.Name", databaseCode);
			trigger.JobDataMap.Put("User.Data.Type", dataType);
			trigger.JobDataMap.Put("User.Data.Filename", filename);
			if (userDataItems != null)
			{
				// Items are copied into a List for the job; when null, the key is absent from the
				// map rather than set to null.
				trigger.JobDataMap.Put("User.Data.Items", userDataItems.ToList());
			}

			return trigger;
		}

		private void InvokeStatusUpdateEvent()
		{
			// The delegate is copied to a local so an unsubscribe between the check and the call
			// cannot leave it null.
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
				// Combines database code and class name, e.g. "X.DatabaseUserDataJobWorkflow";
				// CreateJobTrigger looks up registered listeners by this name.
				return string.Format("{0}.{1}", _databaseStatus.Database.DatabaseInfo.Code, GetType().Name);
			}
		}

		public override async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
		{
			// Any job that is neither export nor import counts as a delete when choosing the
			// state.
			bool isExport = context.JobDetail.JobType.Equals(typeof(ExportUserDataJob));
			bool isImport = context.JobDetail.JobType.Equals(typeof(ImportUserDataJob));

			var dataType = context.MergedJobDataMap.GetValue<UserDataType>("User.Data.Type");
			// Data types outside these three cases leave the state unchanged but still raise an
			// event.
			switch (dataType)
			{
				case UserDataType.TrimNotes:
					_databaseStatus.UpdateState(isExport ? DatabaseUpdateState.ExportingTrimNotes : (isImport ? DatabaseUpdateState.ImportingTrimNotes : DatabaseUpdateState.DeletingTrimNotes));
					break;
				case UserDataType.AssetPhotos:
					_databaseStatus.UpdateState(isExport ? DatabaseUpdateState.ExportingAssetPhotos : (isImport ? DatabaseUpdateState.ImportingAssetPhotos : DatabaseUpdateState.DeletingAssetPhotos));
					break;
				case UserDataType.AssetSubscription:
					_databaseStatus.UpdateState(isExport ? DatabaseUpdateState.ExportingAssetSubscription : (isImport ? DatabaseUpdateState.ImportingAssetSubscription : DatabaseUpdateState.DeletingAssetSubscription));
					break;
			}
			// Clears an error left by an earlier run before the new state is announced.
			_databaseStatus.Error = ErrorCode.NoError;
			InvokeStatusUpdateEvent();
		}
		
		public override async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
		{
			if (jobException != null)
			{
				_log.Error(string.Format("Job {0} failed.", context.JobDetail.Key.ToString()), jobException);
				// On retry the current trigger is replaced and no event is raised, so subscribers
				// keep seeing the in-progress state.
				if (_jobRetryStrategy.ShouldRetry(context))
				{
					ITrigger newTrigger = _jobRetryStrategy.GetTrigger(context);
					context.Scheduler.RescheduleJob(context.Trigger.Key, newTrigger).GetAwaiter().GetResult();
					return;
				}
				// The state is left as set before the run, so the first event reports the
				// in-progress state together with the error code.
				_databaseStatus.Error = ResolveErrorMessage(context, jobException);
			}
			else {
				bool isExport = context.JobDetail.JobType.Equals(typeof(ExportUserDataJob));
				bool isImport = context.JobDetail.JobType.Equals(typeof(ImportUserDataJob));

				// Without a UserDataJobResult no finished state or filename is recorded, yet both
				// events still fire.
				var userDataResult = context.Result as UserDataJobResult;
				if (userDataResult != null)
				{
					switch (userDataResult.UserDataType)
					{
						case UserDataType.TrimNotes:
							_databaseStatus.UpdateState(isExport ? DatabaseUpdateState.ExportedTrimNotes : (isImport ? DatabaseUpdateState.ImportedTrimNotes : DatabaseUpdateState.DeletedTrimNotes));
							break;

						case UserDataType.AssetPhotos:
							_databaseStatus.UpdateState(isExport ? DatabaseUpdateState.ExportedAssetPhotos : (isImport ? DatabaseUpdateState.ImportedAssetPhotos : DatabaseUpdateState.DeletedAssetPhotos));
							break;

						case UserDataType.AssetSubscription:
							_databaseStatus.UpdateState(isExport ? DatabaseUpdateState.ExportedAssetSubscription : (isImport ? DatabaseUpdateState.ImportedAssetSubscription : DatabaseUpdateState.DeletedAssetSubscription));
							break;
					}

					_databaseStatus.DatabaseUserDataFile = userDataResult.UserDataFilename;
				}
			}
			// Two events follow each completion: the outcome, then Ready on the same object, so
			// subscribers must read the outcome during the first call.
			InvokeStatusUpdateEvent();
			_databaseStatus.UpdateState(DatabaseUpdateState.Ready);
			InvokeStatusUpdateEvent();
		}

		private ErrorCode ResolveErrorMessage(IJobExecutionContext context, JobExecutionException jobException)
		{
			if (context.JobDetail.JobType.Equals(typeof(ExportUserDataJob)))
			{
				return ErrorCode.DatabaseExportUserDataError;
			}

			if (context.JobDetail.JobType.Equals(typeof(ImportUserDataJob)))
			{
				return ErrorCode.DatabaseImportUserDataError;
			}

			_log.WarnFormat("No error code defined for job {0}", context.JobDetail.Key.ToString());
			// Delete failures reach this point and are reported as NoError, with only a warning
			// logged.
			return ErrorCode.NoError;
		}

	}
}
