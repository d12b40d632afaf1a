/*
 * Runs the service's background work on a Quartz scheduler: a licence check job, a remote status
 * download job, and optional cron-driven archive maintenance and licence validation jobs. Start
 * creates and registers the jobs, then schedules either the download job (licence valid, online)
 * or the licence check job, which polls until it succeeds. The controller listens for completion
 * of only those two jobs: a successful licence check swaps the polling trigger over to the
 * download job, and a finished download re-checks the licence and parses the archive's first entry
 * into the update list. Status changes go through UpdateServiceStatus and raise
 * ServiceStatusUpdate; SkipStatusChange suppresses them and bypasses the state guards in Start and
 * Stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EVVOTIA.V5.DataUpdate.Service.Configuration;
using EVVOTIA.V5.DataUpdate.Service.Helpers;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Archiving;
using EVVOTIA.V5.DataUpdate.Service.Jobs.FileDownload;
using EVVOTIA.V5.DataUpdate.Service.Jobs.Licence;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Quartz;
using Quartz.Impl.Matchers;
using Quartz.Listener;
using Quartz.Util;
using SharpCompress.Readers;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.DataUpdate.Service.Controller
{
    /// <summary>
    /// Acts as its own Quartz job listener, so JobWasExecuted is called back on a scheduler thread
    /// after each matched job run.
    /// </summary>
    public class ServiceJobController : JobListenerSupport, IServiceJobController
    {
        private readonly IScheduler _scheduler;
        private readonly IConfigurationManager _configManager;
        private readonly ILicenceManager _licenceManager;
        private readonly IJobRetryStrategy _jobRetryStrategy;
        private static ILog _log = LogManager.GetLogger(typeof(ServiceJobController));

        /// <summary>
        /// Each job key stays null until its job is created; Stop deletes only the non-null ones,
        /// so it is harmless before Start.
        /// </summary>
        private JobKey _licenceCheckJobKey;
        private JobKey _statusDownloadJobKey;
        private JobKey _archiveMaintenanceJobKey;
        private JobKey _scheduledLicenceJobKey;
        /// <summary>
        /// Holds the trigger last created by ScheduleJob, shared by whichever polling job is
        /// active, so unscheduling it stops the current poll before the other job is scheduled.
        /// </summary>
        private TriggerKey _jobTriggerKey;
        /// <summary>
        /// Starts at MinValue so the first timestamped archive entry always counts as newer.
        /// </summary>
        private DateTime _updatesTimestamp = DateTime.MinValue;
        /// <summary>
        /// Null until the first status file is parsed, and reset to null by Start in offline mode.
        /// </summary>
        private List<IUpdateItem> _latestUpdates;

        public event Action RemoteStatusUpdate;
        public event Action<ServiceStatus> ServiceStatusUpdate;
        /// <summary>
        /// Paused counts as not started, since only Running returns true.
        /// </summary>
        public bool Started => Status.State == ServiceStatus.ServiceState.Running;
        public ServiceStatus Status { get; private set; }

        /// <summary>
        /// When set, Start and Stop run even if the current state would block them, and status
        /// changes and their events are not raised.
        /// </summary>
        public bool SkipStatusChange { get; set; }

        public ServiceJobController(IScheduler scheduler, IConfigurationManager configManager, 
            ILicenceManager licenceManager, IJobRetryStrategy jobRetryStrategy)
        {
            Throw.IfNull(scheduler, nameof(scheduler));
            Throw.IfNull(configManager, nameof(configManager));
            Throw.IfNull(licenceManager, nameof(licenceManager));
            Throw.IfNull(jobRetryStrategy, nameof(jobRetryStrategy));

            _scheduler = scheduler;
            _configManager = configManager;
            _licenceManager = licenceManager;
            _jobRetryStrategy = jobRetryStrategy;
            Status = new ServiceStatus() { State = ServiceStatus.ServiceState.Stopped };
        }

        public void Start()
        {
            // Normally starts only from Stopped with the service enabled in configuration;
            // SkipStatusChange forces a restart regardless of state.
            if ((Status.State == ServiceStatus.ServiceState.Stopped && _configManager.SystemConfiguration.ServiceEnabled)
                || SkipStatusChange )
            {
                // Brings a scheduler in standby back to running; Quartz cannot restart a scheduler
                // after Shutdown, so Start only works after a Stop without shutdown.
                _scheduler.Start().GetAwaiter().GetResult();
                Status.IsOffline = _configManager.SystemConfiguration.OfflineMode;
                CreateJobs();
                if (Status.IsOffline && HasUpdates)
                {
                    // Offline mode drops updates from an earlier online run; an empty list is left
                    // as is. The stored timestamp is kept, but a null list makes the next download
                    // parse again.
                    _latestUpdates = null;
                }
                // Raised even when nothing changed, so listeners read the current Updates after
                // every start.
                TriggerRemoteStatusUpdateEvent();
            }
        }

        public void Stop(bool shutdownScheduler)
        {
            if (Status.State != ServiceStatus.ServiceState.Stopped || shutdownScheduler || SkipStatusChange)
            {
                // The listener is removed first, so jobs that finish while being deleted or
                // interrupted no longer reach JobWasExecuted and change the status.
                _scheduler.ListenerManager.RemoveJobListener(Name);
                if (_licenceCheckJobKey != null)
                    _scheduler.DeleteJob(_licenceCheckJobKey).GetAwaiter().GetResult();
                if (_statusDownloadJobKey != null)
                    _scheduler.DeleteJob(_statusDownloadJobKey).GetAwaiter().GetResult();
                if (_archiveMaintenanceJobKey != null)
                    _scheduler.DeleteJob(_archiveMaintenanceJobKey).GetAwaiter().GetResult();
                if (_scheduledLicenceJobKey != null)
                    _scheduler.DeleteJob(_scheduledLicenceJobKey).GetAwaiter().GetResult();
                // Requesting the interrupt
                foreach (var job in _scheduler.GetCurrentlyExecutingJobs().GetAwaiter().GetResult())
                {
                    // Every running job is asked to stop through its cancellation token. Only jobs
                    // that watch it (the file download) stop; the others keep going until they finish.
                    _scheduler.Interrupt(job.FireInstanceId).GetAwaiter().GetResult();
                }
                // Only set scheduler to Standby mode
                if (shutdownScheduler && !_scheduler.IsShutdown)
                    _scheduler.Shutdown().GetAwaiter().GetResult();
                else
                    _scheduler.Standby().GetAwaiter().GetResult();
                // Update Satus
                if (!SkipStatusChange)
                    UpdateServiceStatus(ServiceStatus.ServiceState.Stopped);
            }
        }

        /// <summary>
        /// Pauses every trigger in the scheduler, not only those created here, and only from
        /// Running.
        /// </summary>
        public void Pause()
        {
            if (Status.State == ServiceStatus.ServiceState.Running)
            {
                _scheduler.PauseAll().GetAwaiter().GetResult();
                UpdateServiceStatus(ServiceStatus.ServiceState.Paused);
            }
        }

        /// <summary>
        /// Only a paused controller resumes; a stopped one has to go through Start.
        /// </summary>
        public void Resume()
        {
            if (Status.State == ServiceStatus.ServiceState.Paused)
            {
                _scheduler.ResumeAll().GetAwaiter().GetResult();
                UpdateServiceStatus(ServiceStatus.ServiceState.Running);
            }
        }

        /// <summary>
        /// Registers all jobs, then attaches this controller as listener for the licence check and
        /// download keys only, so archive and scheduled licence jobs never call back into
        /// JobWasExecuted.
        /// </summary>
        private void CreateJobs()
        {
            // Licence Job
            _licenceCheckJobKey = new JobKey("Licence Check");
            // Quartz accepts a job without a trigger only if it is durable; replace=true lets a
            // second Start overwrite the job stored by the first.
            var jobLicenceCheck = JobBuilder.Create<LicenceCheckJob>().WithIdentity(_licenceCheckJobKey)
                .StoreDurably().Build();
            _scheduler.AddJob(jobLicenceCheck, true).GetAwaiter().GetResult();
            // Scheduled licence validation job
            CreateScheduledLicenceValidateJob();
            // Download csv file using BITS asynchronously
            _statusDownloadJobKey = new JobKey("Remote Status Download");
            var fileDownloadDetails = Path.Combine(_configManager.SystemConfiguration.RemoteStatusPath, _configManager.SystemConfiguration.RemoteStatusFileName);
            var jobDownloadStatus = JobBuilder.Create<FileDownloadJob>().WithIdentity(_statusDownloadJobKey)
                .StoreDurably()
                .Build();
            // The download job reads this list and the overwrite flag from its data map;
            // JobWasExecuted later reads the list back to find the downloaded file at index 0.
            jobDownloadStatus.JobDataMap.Put("File.Download.List", new[]
                {
                    new FileDownload {
                        SourcePath = fileDownloadDetails,
                        DestinationPath = Path.Combine(_configManager.SystemConfiguration.DatabaseDownloadDirectory, _configManager.SystemConfiguration.RemoteStatusFileName)
                    }
                });
            jobDownloadStatus.JobDataMap.Put("Overwrite.Files", true);
            _scheduler.AddJob(jobDownloadStatus, true).GetAwaiter().GetResult();

            // Status Change Listener (download finished)
            _scheduler.ListenerManager. AddJobListener(this, KeyMatcher<JobKey>.KeyEquals(_licenceCheckJobKey),
                KeyMatcher<JobKey>.KeyEquals(_statusDownloadJobKey));

            // Create archive maintenance job if scheduled
            CreateArchiveMaintenanceJob();

            // Start jobs
            if (_licenceManager.IsLicenceValid())
            {
                // In offline mode nothing polls the remote file, but the status still becomes
                // Running.
                if (!Status.IsOffline)
                    ScheduleJob(_statusDownloadJobKey, _configManager.SystemConfiguration.RemoteServerPollingInterval);
                if (!SkipStatusChange)
                    UpdateServiceStatus(ServiceStatus.ServiceState.Running);
            }
            else
            {
                // With an invalid licence only the licence check job polls; the download job waits
                // until a check succeeds.
                ScheduleJob(_licenceCheckJobKey, _configManager.SystemConfiguration.RemoteServerPollingInterval);
                if (!SkipStatusChange)
                    UpdateServiceStatus(ServiceStatus.ServiceState.Running, GetLicenceError());
            }
            
        }

        /// <summary>
        /// Only the licence check and download jobs arrive here, because of the key matchers given
        /// when the listener was added.
        /// </summary>
        public override async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
        {
            if (jobException != null)
            {
                _log.Error($"Job {context.JobDetail.Key.ToString()} failed.", jobException);
                // The job key and HResult choose the error code, while the state is kept as it is.
                if (!SkipStatusChange)
                    UpdateServiceStatus(ResolveErrorMessage(context, jobException));
                // Job retry
                if (_jobRetryStrategy.ShouldRetry(context))
                {
                    var newTrigger = _jobRetryStrategy.GetTrigger(context);
                    // The retry trigger replaces the failed one under the same trigger key, so the
                    // polling schedule is whatever the strategy returns.
                    context.Scheduler.RescheduleJob(context.Trigger.Key, newTrigger).GetAwaiter().GetResult();
                }
            }
            else
            {
                if (context.JobDetail.Key.Equals(_statusDownloadJobKey))
                {
                    // Ensure that licence is still valid
                    _licenceManager.Refresh();
                    // The licence is refreshed after each successful download, so an expiry found
                    // mid-run switches back to licence polling.
                    if (!_licenceManager.IsLicenceValid())
                    {
                        if (!SkipStatusChange)
                            UpdateServiceStatus(GetLicenceError());
                        _log.Warn("Disabling remote status download due to licence issue");
                        // _jobTriggerKey points at the download trigger here, because the download
                        // job was the last one scheduled.
                        _scheduler.UnscheduleJob(_jobTriggerKey).GetAwaiter().GetResult();
                        ScheduleJob(_licenceCheckJobKey, _configManager.SystemConfiguration.RemoteServerPollingInterval);
                        // Check licence again after inteval
                    }
                    else
                    {
                        // A successful download clears an earlier error, such as a failed
                        // download, while the state stays the same.
                        if (Status.HasError && !SkipStatusChange)
                            UpdateServiceStatus(ErrorCode.NoError);
                        _log.Info("Remote status file downloaded");
                        // Extract zip archive
                        var fileDownloadDetails = context.MergedJobDataMap.GetValue<FileDownload[]>("File.Download.List");
                        var path = fileDownloadDetails[0].DestinationPath;
                        // A missing file ends the run without error or event.
                        if (File.Exists(path))
                        {
                            // ReaderFactory detects the archive format from the stream; only the
                            // first entry is read, and an empty archive does nothing.
                            using (var fileStream = File.OpenRead(path))
                            using (var reader = ReaderFactory.Open(fileStream))
                            {
                                if (reader.MoveToNextEntry())
                                {
                                    var timestamp = reader.Entry.LastModifiedTime;
                                    if (timestamp.HasValue)
                                    {
                                        // Example: stored 10:00 and the entry says 10:00, so the
                                        // run stops without an event; 10:05 is stored and parsed.
                                        // A null list always forces a parse.
                                        if (timestamp.Value <= _updatesTimestamp && _latestUpdates != null)
                                        {
                                            _log.DebugFormat("Remote status has not changed, timestamp={0}", timestamp.Value);
                                            return; // Nothing changed
                                        }
                                        
                                        // An entry with no timestamp skips this block, so it is
                                        // parsed on every download and the stored timestamp is not
                                        // touched.
                                        _updatesTimestamp = timestamp.Value;
                                    }

                                    using (var entryStream = reader.OpenEntryStream())
                                    {
                                        // The list is replaced only after parsing succeeds, so a
                                        // parse exception leaves the previous updates in place.
                                        _latestUpdates = UpdateStatusParser.Parse(entryStream).ToList();
                                    }

                                    _log.Debug("Parsed remote status file");
                                    // Fires only when a new or first list was parsed.
                                    TriggerRemoteStatusUpdateEvent();
                                }
                            }
                        }
                    }

                }
                // Licence Check Job
                else if (context.JobDetail.Key.Equals(_licenceCheckJobKey) && context.Result!= null && (bool)context.Result)
                {
                    // The licence check job reports success by setting its result to true; a null
                    // or false result leaves licence polling running.
                    _log.Info("Licence is valid");
                    // Start Remote Status Download
                    _scheduler.UnscheduleJob(_jobTriggerKey).GetAwaiter().GetResult();
                    if (!Status.IsOffline)
                    {
                        _log.Info("Enabling remote status download");
                        ScheduleJob(_statusDownloadJobKey, _configManager.SystemConfiguration.RemoteServerPollingInterval);
                    }
                    if (!SkipStatusChange)
                        UpdateServiceStatus(ServiceStatus.ServiceState.Running);
                }
            }
        }

        /// <summary>
        /// Quartz identifies listeners by name, so RemoveJobListener in Stop finds this instance by
        /// the same string.
        /// </summary>
        public override string Name => ToString();

        public IEnumerable<IUpdateItem> Updates => _latestUpdates;

        /// <summary>
        /// Polls every interval minutes, from now, with no end. The trigger key copies the job key,
        /// for example "Licence Check" in the default group, so each job has at most one polling
        /// trigger from here.
        /// </summary>
        private void ScheduleJob(JobKey jobKey, int interval)
        {
            _jobTriggerKey = new TriggerKey(jobKey.Name, jobKey.Group);
            // Priority 10 is above Quartz's default of 5, so these triggers fire first when
            // several are due at once.
            var jobTrigger = TriggerBuilder.Create()
                .WithIdentity(_jobTriggerKey)
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(interval).RepeatForever())
                .WithPriority(10)
                .ForJob(jobKey)
                .StartNow()
                .Build();
            _scheduler.ScheduleJob(jobTrigger).GetAwaiter().GetResult();
        }

        /// <summary>
        /// False both before the first parse and when the parsed file had no entries.
        /// </summary>
        public bool HasUpdates => _latestUpdates != null && _latestUpdates.Any();

        private void UpdateServiceStatus(ServiceStatus.ServiceState state, ErrorCode errorCode = ErrorCode.NoError)
        {
            // The warning flag is cleared on every call, even when the status is not changed.
            Status.HasWarning = false;
            if (!SkipStatusChange)
            {
                // The event fires only on a real change: going from Running/NoError to
                // Running/LicenceExpired raises it, and repeating the same pair does not.
                if (Status.State != state || Status.Error != errorCode)
                {
                    Status.State = state;
                    Status.Error = errorCode;
                    // Stopped and Paused are reported as warnings, not errors.
                    if (Status.State == ServiceStatus.ServiceState.Stopped || Status.State == ServiceStatus.ServiceState.Paused)
                        Status.HasWarning = true;
                    ServiceStatusUpdate?.Invoke(Status);
                }
            }
        }

        private void UpdateServiceStatus(ErrorCode errorCode)
        {
            // Keeps the current state and changes only the error code.
            UpdateServiceStatus(Status.State, errorCode);
        }

        /// <summary>
        /// Maps a failed job to an error code by its job key and, for downloads, by the HResult of
        /// the inner exception.
        /// </summary>
        private ErrorCode ResolveErrorMessage(IJobExecutionContext context, JobExecutionException jobException)
        {
            if (context.JobDetail.Key.Equals(_licenceCheckJobKey))
                return ErrorCode.LicenceJobFailure;
            if (context.JobDetail.Key.Equals(_statusDownloadJobKey))
            {
                if (jobException != null && jobException.InnerException != null)
                {
                    // Cast to uint so the negative int HResult compares with the hexadecimal case
                    // values, which are above int.MaxValue.
                    uint errorCode = (uint)jobException.InnerException.HResult;
                    // catch the possible raised BITS exceptions
                    switch (errorCode)
                    {
                        case 0x80190191: // BG_E_HTTP_ERROR_401
                        case 0x80200040:
                            {
                                return ErrorCode.FileDownloadAccessDenied;
                            }
                        case 0x80190197: // BG_E_HTTP_ERROR_407
                        case 0x8020003F:
                            {
                                return ErrorCode.FileDownloadNoConnection;
                            }
                        case 0x80070070:
                            {
                                return ErrorCode.FileDownloadProxyFailure;
                            }
                        default:
                            {
                                // Any other HResult, or a download failure with no inner
                                // exception, becomes the generic download failure.
                                return ErrorCode.FileDownloadFailure;
                            }

                    }
                }
                return ErrorCode.FileDownloadFailure;
            }

            _log.WarnFormat("No error code defined for job {0}", context.JobDetail.Key.ToString());
            // Other keys fall back to NoError, which clears any earlier error once it reaches
            // UpdateServiceStatus.
            return ErrorCode.NoError;
        }

        private void CreateArchiveMaintenanceJob()
        {
            // An empty or null cron schedule means no archive maintenance job and a null key.
            if (!string.IsNullOrEmpty(_configManager.SystemConfiguration.ArchiveMaintenanceJobSchedule))
            {
                _archiveMaintenanceJobKey = new JobKey("Archive Maintenance");
                var jobArchiveMaintenance = JobBuilder.Create<ArchiveMaintenanceJob>().WithIdentity(_archiveMaintenanceJobKey).Build();
                // The third argument lets Quartz store this non-durable job until the trigger
                // below is scheduled for it.
                _scheduler.AddJob(jobArchiveMaintenance, true, true).GetAwaiter().GetResult();

                var jobTrigger = TriggerBuilder.Create()
                    .WithIdentity(_archiveMaintenanceJobKey.Name)
                    .WithCronSchedule(_configManager.SystemConfiguration.ArchiveMaintenanceJobSchedule)
                    .WithPriority(10)
                    .ForJob(jobArchiveMaintenance)
                    .Build();
                var scheduled = _scheduler.ScheduleJob(jobTrigger).GetAwaiter().GetResult();
                // ScheduleJob returns the first fire time from the cron schedule.
                _log.DebugFormat("{0} job will run now and next at {1}", jobArchiveMaintenance.Key, scheduled.LocalDateTime.ToString());
                // Runs the job once right away as well as on its cron schedule.
                _scheduler.TriggerJob(_archiveMaintenanceJobKey).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Works the same way as the archive maintenance setup: it runs only if a cron schedule is
        /// set, runs once at once, then follows the cron schedule.
        /// </summary>
        private void CreateScheduledLicenceValidateJob()
        {
            if (!string.IsNullOrEmpty(_configManager.SystemConfiguration.LicenceJobSchedule))
            {
                _scheduledLicenceJobKey = new JobKey("Scheduled Licence Validate");
                var jobScheduledLicenceValidate = JobBuilder.Create<LicenceValidateJob>().WithIdentity(_scheduledLicenceJobKey).Build();
                _scheduler.AddJob(jobScheduledLicenceValidate, true, true).GetAwaiter().GetResult();

                var jobTrigger = TriggerBuilder.Create()
                    .WithIdentity(_scheduledLicenceJobKey.Name)
                    .WithCronSchedule(_configManager.SystemConfiguration.LicenceJobSchedule)
                    .WithPriority(10)
                    .ForJob(jobScheduledLicenceValidate)
                    .Build();
                var scheduled = _scheduler.ScheduleJob(jobTrigger).GetAwaiter().GetResult();
                _log.DebugFormat("{0} job will run now and next at {1}", jobScheduledLicenceValidate.Key, scheduled.LocalDateTime.ToString());
                _scheduler.TriggerJob(_scheduledLicenceJobKey).GetAwaiter().GetResult();
            }
        }

        
        /// <summary>
        /// Expired licences and licences with no licensed databases both give LicenceExpired; any
        /// other case, including an invalid number, gives LicenceInvalid.
        /// </summary>
        private ErrorCode GetLicenceError()
        {
            // Set service status
            if (_licenceManager.IsLicenceNumberValid())
            {
                if ( _licenceManager.HasLicenceExpired())
                {
                    _log.Error("Licence has expired");
                    return ErrorCode.LicenceExpired;
                }
                if (!_licenceManager.HasLicencedDatabases())
                {
                    _log.Error("No licenced databases, the licence may have expired");
                    return ErrorCode.LicenceExpired;
                }
            }
            _log.Error("Licence is invalid");
            return ErrorCode.LicenceInvalid;
        }

        private void TriggerRemoteStatusUpdateEvent()
        {
            // Handlers run on the calling thread, which is the scheduler's job thread when called
            // from JobWasExecuted.
            RemoteStatusUpdate?.Invoke();
        }
    }

    /* Object represents the downloaded status file.
     * Encapsulates the data in UpdateItem[]
     */
    [XmlRoot(ElementName = "VehsFiles")]
    public class UpdateStatus
    {
        /// <summary>
        /// Each VehsFile element under the VehsFiles root is read into one UpdateItem.
        /// </summary>
        [XmlElement("VehsFile")]
        public UpdateItem[] Updates;
    }
}
