/*
 * Tracks one configured database through a set of Quartz jobs and turns their progress into a
 * single status event. The constructor stores durable download, install and update-install status
 * jobs plus a file download job, grouped under the database id, and attaches one listener to each
 * status job. It also builds four workflows. Listeners and workflows all feed the StatusUpdate
 * event through a filter that remembers the last published status. Start and Stop methods turn the
 * listeners on or off, and status jobs are triggered at once or on each remote update. Dispose
 * detaches everything and deletes the jobs the constructor stored.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;

using Quartz;
using Quartz.Impl.Matchers;

using log4net;

using EVVOTIA.V5.DataUpdate.Shared;

using EVVOTIA.V5.V5Monitor.Shared;

using EVVOTIA.V5.DataUpdate.Service.Jobs;
using EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Database;
using EVVOTIA.V5.DataUpdate.Service.Controller.Workflow;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Database;
using EVVOTIA.V5.Shared.Model;

#endregion

namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    /// <summary>
    /// One instance per database id. Every scheduler call is made synchronously through
    /// GetAwaiter().GetResult(), so each public method blocks until the scheduler finishes.
    /// </summary>
    public class DatabaseInstanceJobController : IDisposable
    {
        #region Private Variables

        private static readonly ILog _log = LogManager.GetLogger(typeof(DatabaseInstanceJobController));

        /// <summary>
        /// Not readonly because UpdateConfiguration replaces it. Its Id is used as the Quartz group
        /// of every job key created here, so controllers for different ids get distinct keys.
        /// </summary>
        private DatabaseConfiguration _userDatabaseConfig;

        private readonly IScheduler _scheduler;
        private readonly IServiceJobController _serviceJobController;
        private readonly IDatabaseManager _databaseManager;
        private readonly ILicenceManager _licenceManager;

        /// <summary>
        /// These three keys are built in the constructor from fixed names plus the database id. The
        /// install, update and premark keys below are supplied by the caller instead.
        /// </summary>
        private readonly JobKey _downloadStatusJobKey;
        private readonly JobKey _installStatusJobKey;
        private readonly JobKey _fileDownloadJobKey;

        private readonly JobKey _premarkDatabaseJobKey;
        private readonly JobKey _installDatabaseJobKey;
        private readonly JobKey _installUpdateJobKey;
        private readonly JobKey _updateInstallStatusJobKey;

        /// <summary>
        /// Each listener is registered only for its own status job key. Its Enabled flag decides
        /// whether TriggerStatusJob runs that job, and the Stop methods clear it.
        /// </summary>
        private readonly DatabaseJobListener _installJobListener;
        private readonly DatabaseJobListener _downloadJobListener;
        private readonly DatabaseJobListener _updateInstallJobListener;

        private DatabaseUserDataJobWorkflow _databaseUserDataJobWorkflow;
        private InstallDatabaseJobWorkflow _installDatabaseJobWorkflow;
        private UninstallDatabaseJobWorkflow _uninstallDatabaseJobWorkflow;
        private PremarkDatabaseJobWorkflow _premarkDatabaseJobWorkflow;

        /// <summary>
        /// The last status passed to subscribers, or the status GetStatus cached. Together with
        /// _lastStatusFromWorkflow it drives the filter in InvokeStatusUpdateEvent, so a running
        /// workflow's status is not overwritten by job status until that workflow reports Complete.
        /// </summary>
        private DatabaseStatus _lastStatus;
        private bool _lastStatusFromWorkflow;
        private volatile bool _disposed;

        #endregion

        #region Events

        /// <summary>
        /// Raised only when InvokeStatusUpdateEvent's filter accepts a new status. The status
        /// passed to subscribers carries the current configuration.
        /// </summary>
        public event Action<DatabaseStatus> StatusUpdate;

        #endregion

        #region Constructors

        /// <summary>
        /// Every argument is checked for null before anything is stored. Jobs are then added with
        /// replace: true, so building a second controller for the same id overwrites the stored job
        /// definitions and their job data. The remote-update subscription is attached last, after
        /// the jobs and listeners it relies on exist.
        /// </summary>
        public DatabaseInstanceJobController(DatabaseConfiguration databaseConfig,
                                             JobKey installDatabaseJobKey,
                                             JobKey installUpdateJobKey,
                                             JobKey premarkDatabaseJobKey,
                                             IScheduler scheduler,
                                             IServiceJobController serviceJobController,
                                             IDatabaseManager databaseManager,
                                             IJobRetryStrategy jobRetryStrategy,
                                             ILicenceManager licenceManager)
        {
            Throw.IfNull(databaseConfig, "databaseConfig");
            Throw.IfNull(installDatabaseJobKey, "installDatabaseJobKey");
            Throw.IfNull(installUpdateJobKey, "installUpdateJobKey");
            Throw.IfNull(premarkDatabaseJobKey, "premarkDatabaseJobKey");
            Throw.IfNull(scheduler, "scheduler");
            Throw.IfNull(serviceJobController, "serviceJobController");
            Throw.IfNull(databaseManager, "databaseManager");
            Throw.IfNull(jobRetryStrategy, "jobRetryStrategy");
            Throw.IfNull(licenceManager, "licenceManager");

            this._userDatabaseConfig = databaseConfig;
            this._installDatabaseJobKey = installDatabaseJobKey;
            this._installUpdateJobKey = installUpdateJobKey;
            this._premarkDatabaseJobKey = premarkDatabaseJobKey;
            this._scheduler = scheduler;
            this._serviceJobController = serviceJobController;
            this._databaseManager = databaseManager;
            this._licenceManager = licenceManager;
            // Refreshes the manager for this id before the shared Database object below gets its
            // state from that manager.
            this._databaseManager.Refresh(this._userDatabaseConfig.Id);

            // This single Database instance is handed to every status job and workflow, so they
            // all refer to one shared object.
            EVVOTIA.V5.DataUpdate.Shared.Database database = new EVVOTIA.V5.DataUpdate.Shared.Database { DatabaseInfo = databaseConfig.DatabaseInfo };
            BaseDatabaseStatusJob.UpdateDatabaseState(database, this._databaseManager, this._serviceJobController);

            this._fileDownloadJobKey = new JobKey("File Download", this._userDatabaseConfig.Id);
            var fileDownloadJobDetail = JobBuilder.Create<FileDownloadJob>().
                                                   WithIdentity(this._fileDownloadJobKey).
                                                   StoreDurably().
                                                   Build();
            // Set on the detail before it is stored, so the stored job carries this flag in its
            // data.
            fileDownloadJobDetail.JobDataMap["Overwrite.Files"] = true;
            // StoreDurably is required here: Quartz only lets AddJob store a job that has no
            // trigger when the job is durable. The job stays stored until Dispose deletes it.
            this._scheduler.AddJob(fileDownloadJobDetail, replace: true).GetAwaiter().GetResult();

            this._downloadStatusJobKey = new JobKey("Database Download Status", this._userDatabaseConfig.Id);
            var downloadStatusJobDetail = JobBuilder.Create<DatabaseDownloadStatusJob>().
                                                     WithIdentity(this._downloadStatusJobKey).
                                                     StoreDurably().
                                                     Build();
            // Initialised before AddJob so whatever it places on the detail is saved with the
            // stored job.
            DatabaseDownloadStatusJob.InitialiseJob(downloadStatusJobDetail, this._userDatabaseConfig, this._fileDownloadJobKey, database);
            this._scheduler.AddJob(downloadStatusJobDetail, replace: true).GetAwaiter().GetResult();

            this._installStatusJobKey = new JobKey("Database Install Status", this._userDatabaseConfig.Id);
            var installStatusJobDetail = JobBuilder.Create<DatabaseInstallStatusJob>().
                                                    WithIdentity(this._installStatusJobKey).
                                                    StoreDurably().
                                                    Build();
            // The install status job receives every related key: file download, install, update
            // install and premark.
            DatabaseInstallStatusJob.InitialiseJob(installStatusJobDetail,
                                                   this._userDatabaseConfig,
                                                   this._fileDownloadJobKey,
                                                   this._installDatabaseJobKey,
                                                   this._installUpdateJobKey,
                                                   this._premarkDatabaseJobKey,
                                                   database);
            this._scheduler.AddJob(installStatusJobDetail, replace: true).GetAwaiter().GetResult();

            this._updateInstallStatusJobKey = new JobKey("Database Update Install Status", this._userDatabaseConfig.Id);
            var updateInstallStatusJobDetail = JobBuilder.Create<DatabaseUpdateInstallStatusJob>().
                                                          WithIdentity(this._updateInstallStatusJobKey).
                                                          StoreDurably().
                                                          Build();
            DatabaseUpdateInstallStatusJob.InitialiseJob(updateInstallStatusJobDetail, this._userDatabaseConfig, this._fileDownloadJobKey, this._installUpdateJobKey, database);
            this._scheduler.AddJob(updateInstallStatusJobDetail, replace: true).GetAwaiter().GetResult();

            // KeyMatcher limits this listener to the download status job, so events from other
            // jobs never reach it.
            this._downloadJobListener = new DatabaseJobListener(this._downloadStatusJobKey, jobRetryStrategy);
            this._downloadJobListener.StatusUpdate += InvokeStatusUpdateEvent;
            this._scheduler.ListenerManager.AddJobListener(this._downloadJobListener, KeyMatcher<JobKey>.KeyEquals(this._downloadStatusJobKey));

            this._installJobListener = new DatabaseJobListener(this._installStatusJobKey, jobRetryStrategy);
            this._installJobListener.StatusUpdate += InvokeStatusUpdateEvent;
            this._scheduler.ListenerManager.AddJobListener(this._installJobListener, KeyMatcher<JobKey>.KeyEquals(this._installStatusJobKey));

            this._updateInstallJobListener = new DatabaseJobListener(this._updateInstallStatusJobKey, jobRetryStrategy);
            this._updateInstallJobListener.StatusUpdate += InvokeStatusUpdateEvent;
            this._scheduler.ListenerManager.AddJobListener(this._updateInstallJobListener, KeyMatcher<JobKey>.KeyEquals(this._updateInstallStatusJobKey));


            // Workflows report directly to InvokeStatusUpdateEvent rather than through a job
            // listener.
            this._databaseUserDataJobWorkflow = new DatabaseUserDataJobWorkflow(this._scheduler, jobRetryStrategy, database);
            this._databaseUserDataJobWorkflow.StatusUpdate += InvokeStatusUpdateEvent;

            this._installDatabaseJobWorkflow = new InstallDatabaseJobWorkflow(this._scheduler, jobRetryStrategy, databaseManager, this._installDatabaseJobKey, database);
            this._installDatabaseJobWorkflow.StatusUpdate += InvokeStatusUpdateEvent;

            this._uninstallDatabaseJobWorkflow = new UninstallDatabaseJobWorkflow(this._scheduler, jobRetryStrategy, database);
            this._uninstallDatabaseJobWorkflow.StatusUpdate += InvokeStatusUpdateEvent;

            this._premarkDatabaseJobWorkflow = new PremarkDatabaseJobWorkflow(this._scheduler, jobRetryStrategy, this._premarkDatabaseJobKey, database);
            this._premarkDatabaseJobWorkflow.StatusUpdate += InvokeStatusUpdateEvent;

            // From now on, each remote status update from the service job controller calls
            // OnRemoteStatusUpdate.
            this._serviceJobController.RemoteStatusUpdate += OnRemoteStatusUpdate;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Checks only the download and install status jobs, and each one only while its listener
        /// is enabled. The update-install status job is triggered by InstallUpdates and
        /// ResumeInstallUpdates instead.
        /// </summary>
        public void OnRemoteStatusUpdate()
        {
            TriggerStatusJob(this._downloadStatusJobKey, this._downloadJobListener.Enabled);
            TriggerStatusJob(this._installStatusJobKey, this._installJobListener.Enabled);
        }

        /// <summary>
        /// Triggers the job only when it is Started, or Complete with no error. A Complete job that
        /// has an error is left alone, as is any other state. The trigger priority is the
        /// configured priority cast to int.
        /// </summary>
        private void TriggerStatusJob(JobKey statusJobKey, bool enabled)
        {
            if(!enabled) return;
            DatabaseStatus databaseStatus = GetStatus(statusJobKey);
            if(databaseStatus.State == DatabaseUpdateState.Started ||
               (databaseStatus.State == DatabaseUpdateState.Complete && !databaseStatus.HasError))
            {
                _log.DebugFormat("Triggering job {0}", statusJobKey.ToString());
                // Uses the database's configured priority, unlike the update install methods,
                // which always use 10.
                this._scheduler.TriggerJobWithPriority(statusJobKey, (int)this._userDatabaseConfig.Priority);
            }
        }

        /// <summary>
        /// A download that already finished is reset to Started with its error and update cleared,
        /// and that change is published before the listener is re-enabled. When the service
        /// controller is started and has updates, both enabled status jobs are polled at once
        /// instead of waiting for the next remote update.
        /// </summary>
        public void StartDownload()
        {
            _log.DebugFormat("Starting download for {0}", _userDatabaseConfig.Id);

            if (GetStatus(this._downloadStatusJobKey).State == DatabaseUpdateState.Complete)
            {
                BaseDatabaseStatusJob.ResetStatus(this._scheduler.GetJobDetail(this._downloadStatusJobKey).GetAwaiter().GetResult(), DatabaseUpdateState.Started, clearError: true, clearUpdate: true);
                InvokeStatusUpdateEvent();
            }

            this._databaseManager.Refresh(this._userDatabaseConfig.Id);
            this._downloadJobListener.Enabled = true;
            if(_serviceJobController.Started && _serviceJobController.HasUpdates)
            {
                // check for status updates immediately if using remote
                OnRemoteStatusUpdate();
            }
        }

        /// <summary>
        /// Does nothing if the listener is already disabled, so calling it more than once is
        /// harmless. Otherwise it disables the listener and may publish a stopped status.
        /// </summary>
        public void StopDownload()
        {
            if(this._downloadJobListener.Enabled)
            {
                _log.DebugFormat("Stopping download for {0}", _userDatabaseConfig.Id);

                this._downloadJobListener.Enabled = false;
                InvokeStoppedEvent(this._downloadStatusJobKey);
            }
        }

        public void StartInstall()
        {
            _log.DebugFormat("Starting install for {0}", _userDatabaseConfig.Id);

            if(GetStatus(this._installStatusJobKey).State == DatabaseUpdateState.Complete)
            {
                BaseDatabaseStatusJob.ResetStatus(this._scheduler.GetJobDetail(this._installStatusJobKey).GetAwaiter().GetResult(), DatabaseUpdateState.Started, clearError: true, clearUpdate: true);
                InvokeStatusUpdateEvent();
            }

            this._databaseManager.Refresh(this._userDatabaseConfig.Id);
            this._installJobListener.Enabled = true;
            if(_serviceJobController.Started && _serviceJobController.HasUpdates)
            {
                // check for status updates immediately if using remote
                OnRemoteStatusUpdate();
            }
        }

        /// <summary>
        /// Stops both the install and the update-install tracking. Each is handled independently,
        /// and only if its listener is enabled.
        /// </summary>
        public void StopInstall()
        {
            if(this._installJobListener.Enabled)
            {
                _log.DebugFormat("Stopping install for {0}", _userDatabaseConfig.Id);

                this._installJobListener.Enabled = false;
                InvokeStoppedEvent(this._installStatusJobKey);
            }

            if(this._updateInstallJobListener.Enabled)
            {
                _log.DebugFormat("Stopping updates install for {0}", _userDatabaseConfig.Id);

                this._updateInstallJobListener.Enabled = false;
                InvokeStoppedEvent(this._updateInstallStatusJobKey);
            }
        }

        /// <summary>
        /// Marks the job Complete, clearing its error but keeping its update, when it is still
        /// Started or its current trigger is queued. Because || short-circuits, the trigger lookup
        /// only runs when the state is not Started.
        /// </summary>
        private void InvokeStoppedEvent(JobKey statusJobKey)
        {
            if(GetStatus(statusJobKey).State == DatabaseUpdateState.Started ||
               this._scheduler.IsTriggerQueued(BaseDatabaseStatusJob.GetCurrentTrigger(this._scheduler.GetJobDetail(statusJobKey).GetAwaiter().GetResult())))
            {
                BaseDatabaseStatusJob.ResetStatus(this._scheduler.GetJobDetail(statusJobKey).GetAwaiter().GetResult(), DatabaseUpdateState.Complete, clearError: true, clearUpdate: false);
                InvokeStatusUpdateEvent();
            }
        }

        /// <summary>
        /// Used for job-driven changes: publishes the combined status of the three status jobs and
        /// marks it as not coming from a workflow.
        /// </summary>
        private void InvokeStatusUpdateEvent()
        {
            InvokeStatusUpdateEvent(GetCombinedStatus(), isWorkflowStatus: false);
        }

        /// <summary>
        /// Used for workflow reports: the given status is marked as coming from a workflow.
        /// </summary>
        private void InvokeStatusUpdateEvent(DatabaseStatus databaseStatus)
        {
            InvokeStatusUpdateEvent(databaseStatus, isWorkflowStatus: true);
        }

        /// <summary>
        /// Example: if the last status came from a workflow and is Started, a changed job status is
        /// dropped. Once the workflow publishes Complete, job statuses are accepted again. A
        /// workflow status is accepted whenever it differs from the last one.
        /// </summary>
        private void InvokeStatusUpdateEvent(DatabaseStatus databaseStatus, bool isWorkflowStatus)
        {
            // Only update with the new status if:
            // 1. there is no existing status, or
            // 2. the status has changed and:
            //    a. the status is from this job or
            //    b. the status is from a workflow job and not incomplete
            if(this._lastStatus == null ||
               (this._lastStatus.HasChanged(databaseStatus) &&
                (isWorkflowStatus ||
                 !this._lastStatusFromWorkflow ||
                 this._lastStatus.State == DatabaseUpdateState.Complete)))
            {
                // Keeps a clone, so later changes to the caller's object do not change the base
                // used by HasChanged. The original object is what subscribers receive.
                this._lastStatus = databaseStatus.Clone();
                this._lastStatusFromWorkflow = isWorkflowStatus;

                // Copies the delegate to a local first, so an unsubscribe between the null check
                // and the call cannot make it null.
                Action<DatabaseStatus> handler = this.StatusUpdate;
                if(handler != null)
                {
                    handler(UpdateDBDetails(databaseStatus));
                }
            }
        }

        /// <summary>
        /// Changes the given status in place, setting its Database's configuration to the current
        /// one, and returns that same object.
        /// </summary>
        public DatabaseStatus UpdateDBDetails(DatabaseStatus databaseStatus)
        {
            databaseStatus.Database.DatabaseConfig = this._userDatabaseConfig;
            return databaseStatus;
        }

        /// <summary>
        /// Rebuilds the cached status from the jobs when nothing is cached or when the cache holds
        /// a Complete workflow status. So a finished workflow's result is replaced by job status on
        /// the next read. The cached object itself is returned, and forceRefresh changes that
        /// object for every holder.
        /// </summary>
        public DatabaseStatus GetStatus(bool forceRefresh = false )
        {
            if (this._lastStatus == null || (this._lastStatusFromWorkflow && this._lastStatus.State == DatabaseUpdateState.Complete))
            {
                this._lastStatus = GetCombinedStatus();
                this._lastStatusFromWorkflow = false;
            }
            if (forceRefresh)
            {
                // Recomputes the database state on the cached status's Database object from the
                // manager and service controller.
                BaseDatabaseStatusJob.UpdateDatabaseState(this._lastStatus.Database, this._databaseManager, this._serviceJobController);

                // A licence error is recorded only if no other error is already present, so an
                // existing error code is never overwritten.
                if (!this._lastStatus.HasError && !this._licenceManager.IsDatabaseLicensed(this._userDatabaseConfig.Id))
                {
                    this._lastStatus.Error = ErrorCode.LicenceError;
                }
            }
            return this._lastStatus;
        }

        /// <summary>
        /// Chooses the job with the highest state by the enum's order. On ties, install wins over
        /// update-install, and update-install wins over download. Example: if install and download
        /// share the top state, install is chosen.
        /// </summary>
        private DatabaseStatus GetCombinedStatus()
        {
            DatabaseStatus installStatus = GetStatus(this._installStatusJobKey);
            DatabaseStatus updateInstallStatus = GetStatus(this._updateInstallStatusJobKey);
            DatabaseStatus downloadStatus = GetStatus(this._downloadStatusJobKey);

            DatabaseStatus selectedStatus;
            if(installStatus.State >= updateInstallStatus.State &&
               installStatus.State >= downloadStatus.State)
            {
                selectedStatus = installStatus;
            }
            else if(updateInstallStatus.State >= downloadStatus.State)
            {
                selectedStatus = updateInstallStatus;
            }
            else
            {
                selectedStatus = downloadStatus;
            }

            // When the chosen state is Complete, the three statuses are merged, install first,
            // then download, then update-install, instead of returning one of them.
            if(selectedStatus.State == DatabaseUpdateState.Complete)
            {
                selectedStatus = installStatus.Combine(downloadStatus).Combine(updateInstallStatus);
            }

            return selectedStatus;
        }

        /// <summary>
        /// Reads the status kept in the job detail that is stored in the scheduler.
        /// </summary>
        private DatabaseStatus GetStatus(JobKey statusJobKey)
        {
            return BaseDatabaseStatusJob.GetCurrentStatus(this._scheduler.GetJobDetail(statusJobKey).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Ignores null, and ignores a configuration whose Id differs from this instance's. A
        /// matching one replaces the field and is written into all three status jobs.
        /// </summary>
        public void UpdateConfiguration(DatabaseConfiguration configuration)
        {
            if(configuration != null && configuration.Id == this._userDatabaseConfig.Id)
            {
                this._userDatabaseConfig = configuration;

                UpdateStatusJobConfiguration(this._downloadStatusJobKey, configuration);
                UpdateStatusJobConfiguration(this._installStatusJobKey, configuration);
                UpdateStatusJobConfiguration(this._updateInstallStatusJobKey, configuration);
            }
        }

        /// <summary>
        /// The fetched detail is stored again with replace: true, so the new configuration is saved
        /// in the scheduler's store and not only on this local copy.
        /// </summary>
        private void UpdateStatusJobConfiguration(JobKey statusJobKey, DatabaseConfiguration configuration)
        {
            IJobDetail jobDetail = this._scheduler.GetJobDetail(statusJobKey).GetAwaiter().GetResult();
            BaseDatabaseStatusJob.SetConfiguration(jobDetail, configuration);
            this._scheduler.AddJob(jobDetail, replace: true).GetAwaiter().GetResult();
        }


        //Update Install
        public void InstallUpdates(IEnumerable<DatabaseUpdateFileInfo> updateFiles)
        {
            // Update installs always run at priority 10, whatever the database's configured
            // priority. The listener is enabled first, then the files are stored, the status is
            // reset to Started, the detail is re-added, and only then is the job triggered.
            const int forcedInstallPriority = 10;
            this._updateInstallJobListener.Enabled = true;

            var updateInstallStatusJob = this._scheduler.GetJobDetail(this._updateInstallStatusJobKey).GetAwaiter().GetResult();
            DatabaseUpdateInstallStatusJob.SetUpdateFiles(updateInstallStatusJob, updateFiles);

            BaseDatabaseStatusJob.ResetStatus(updateInstallStatusJob, DatabaseUpdateState.Started, clearError: true, clearUpdate: true);
            this._scheduler.AddJob(updateInstallStatusJob, replace: true).GetAwaiter().GetResult();

            _log.DebugFormat("Triggering job {0}", this._updateInstallStatusJobKey.ToString());
            this._scheduler.TriggerJobWithPriority(this._updateInstallStatusJobKey, forcedInstallPriority);
        }

        public void ResumeInstallUpdates()
        {
            // Triggers again only if update files are still stored on the job. The status is not
            // reset, so the job carries on from its saved state.
            if(DatabaseUpdateInstallStatusJob.GetUpdateFiles(this._scheduler.GetJobDetail(this._updateInstallStatusJobKey).GetAwaiter().GetResult()).Any())
            {
                this._updateInstallJobListener.Enabled = true;

                const int forcedInstallPriority = 10;
                _log.DebugFormat("Retriggering job {0}", this._updateInstallStatusJobKey.ToString());
                this._scheduler.TriggerJobWithPriority(this._updateInstallStatusJobKey, forcedInstallPriority);
            }
        }

        //User Data

        public void ImportUserData(UserDataType dataType, string importFilename, bool overwriteExisting, IEnumerable<DatabaseUserDataItem> importItems)
        {
            // The workflow reports progress as a workflow status, so during the operation job
            // statuses are held back until it reaches Complete.
            this._databaseUserDataJobWorkflow.Import(dataType, importFilename, overwriteExisting, importItems);
        }

        public void ExportUserData(UserDataType dataType, string exportFilename, IEnumerable<DatabaseUserDataItem> exportItems)
        {
            this._databaseUserDataJobWorkflow.Export(dataType, exportFilename, exportItems);
        }

        public void DeleteUserData(UserDataType dataType, IEnumerable<DatabaseUserDataItem> deleteItems)
        {
            this._databaseUserDataJobWorkflow.Delete(dataType, deleteItems);
        }

        /// <summary>
        /// Delegates to the install workflow, which was built with the install database job key and
        /// the database manager.
        /// </summary>
        public void InstallDatabase(string databaseFilePath)
        {
            this._installDatabaseJobWorkflow.Start(databaseFilePath);
        }

        /// <summary>
        /// The flag is passed through to the uninstall workflow unchanged.
        /// </summary>
        public void UninstallDatabase(bool backupUserData)
        {
            this._uninstallDatabaseJobWorkflow.Start(backupUserData);
        }

        /// <summary>
        /// Uses the premark workflow, which was built with the premark job key given to the
        /// constructor.
        /// </summary>
        public void PremarkDatabase()
        {
            this._premarkDatabaseJobWorkflow.Start();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// SuppressFinalize tells the runtime that no finalizer call is needed once cleanup has
        /// run.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once. On the managed path, tracking is stopped first, so any
        /// stopped status is published while subscribers are still attached. Then the remote
        /// subscription and the three listeners are removed, and the four jobs stored in the
        /// constructor are deleted. _disposed is set whether or not disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(this._disposed)
            {
                return;
            }
            if(disposing)
            {
                // Free any other managed objects here.
                StopDownload();
                StopInstall();

                this._serviceJobController.RemoteStatusUpdate -= OnRemoteStatusUpdate;

                this._scheduler.ListenerManager.RemoveJobListener(this._installJobListener.Name);
                this._scheduler.ListenerManager.RemoveJobListener(this._downloadJobListener.Name);
                this._scheduler.ListenerManager.RemoveJobListener(this._updateInstallJobListener.Name);

                this._scheduler.DeleteJob(this._downloadStatusJobKey).GetAwaiter().GetResult();
                this._scheduler.DeleteJob(this._installStatusJobKey).GetAwaiter().GetResult();
                this._scheduler.DeleteJob(this._updateInstallStatusJobKey).GetAwaiter().GetResult();
                this._scheduler.DeleteJob(this._fileDownloadJobKey).GetAwaiter().GetResult();

                _log.DebugFormat("Instance {0} has been disposed", this._userDatabaseConfig.Id);
            }

            // Free any unmanaged objects here.
            this._disposed = true;
        }

        #endregion
    }
}
