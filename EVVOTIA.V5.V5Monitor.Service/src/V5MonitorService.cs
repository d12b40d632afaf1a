/*
 * Runs as a Windows service that keeps notifications and usage statistics in SQLite files, exposes
 * them to clients through a WCF service, and does background licence, update and relay work.
 * OnStart initialises the two storages, loads the serviceSettings section into one shared settings
 * object, starts the WCF service and a notification listener whose events feed into it, and then
 * starts a scheduler thread, a proxy check and a relay timer. The scheduler thread wakes about
 * once a minute to run the daily licence, procedure, usage-statistics and update tasks and to
 * purge old notifications. The shared settings are guarded by lockerSettings and written back by
 * SaveConfiguration. OnStop undoes startup in order: scheduler, timers, WCF service, listener.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Service.Configuration;
using EVVOTIA.V5.V5Monitor.Shared.Helper;
using log4net;
using Newtonsoft.Json.Linq;
using EVVOTIA.V5.V5Monitor.Service.Services;
using System.Net.Http;
using EVVOTIA.V5.V5Monitor.Shared.Service;
using EVVOTIA.V5.Shared.Model.Proxy;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Exposes service class as web service component so it can be used as windows/web service.
    /// </summary>
    public class V5MonitorService : ServiceBase
    {
        #region Constants and Fields
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        internal static ServiceHost v5ServiceHost = null;
        /// <summary>
        /// Single settings object shared with the WCF service. LoadConfiguration fills it,
        /// OnSettingSet replaces its values in place, and the scheduler and relay code read it.
        /// Reads of the validation time, retention and relay fields are taken under lockerSettings.
        /// </summary>
        private readonly V5MonitorConfiguration _settings = new V5MonitorConfiguration();
        private readonly NotificationStorage _notificationStorage;
        private readonly UsageStatisticsStorage _usageStatisticsStorage;
        private readonly StatusManager _statusManager;
        private readonly V5MonitorWCFService _wcfService;
        private readonly StatisticsManager _statisticsManager;
        private readonly NotificationAlertManager _alertManager;

        /// <summary>
        /// Starts at the DateTime default, so the first scheduler pass after start always counts as
        /// a new day and attempts a purge. Only the scheduler thread reads or writes it.
        /// </summary>
        private DateTime lastDeletionTime;
        /// <summary>
        /// Token passed to the scheduled SendUsageStats calls; StopScheduler cancels it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private object _lockThis = new object();

        /// <summary>
        /// Static lock that guards _settings across the scheduler thread, relay timer callbacks and
        /// WCF setting callbacks.
        /// </summary>
        private static readonly object lockerSettings = new object();

        /// <summary>
        /// Set by StartScheduler; StopScheduler uses a non-null value to decide whether there is a
        /// thread to stop and join.
        /// </summary>
        private static Thread ThreadScheduler = null;

        /// <summary>
        /// Monitor object for the one-minute wait in Schedule and the matching Pulse in
        /// StopScheduler.
        /// </summary>
        private static readonly object lockerScheduler = new object();

        /// <summary>
        /// Volatile so the scheduler thread sees the false written by StopScheduler without a
        /// cached value.
        /// </summary>
        private static volatile bool ContinueScheduler = false;
        /// <summary>
        /// Parameter key under which OnNotificationConsentSettingSet stores the consent flag.
        /// </summary>
        private const string NotificationConsent = "NOTIFICATIONCONSENT";
        /// <summary>
        /// Fallback address that IsDocServiceConnected uses when the doc service app setting is
        /// empty.
        /// </summary>
        private const string EVVOTIADocService = "https://docservice.example/DocService/DocService.svc";
        internal const string DUS_SERVICE_NAME = "EVVOTIA_DUS_Service";

        private const string Licence = "EVVOTIA V4 Licence information";

        /// <summary>
        /// timer to auto start recovery of the Data Update
        /// </summary>
        private Timer _autoRecoveryDUTimer;
        /// <summary>
        /// Created by SetRelayTimer to retry relaying undelivered notifications. It is disposed and
        /// set to null when relaying is switched off or when StopTimers runs.
        /// </summary>
        private Timer _replayTimer;


        /// <summary>
        /// Required designer component.
        /// </summary>
        private IContainer components = null;

        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="V5MonitorService"/> class.
        /// </summary>
        public V5MonitorService()
        {
            InitializeComponent();
            // The name the installer registers and the tray asks for (InitializeComponent's too).
            ServiceName = "V5MonitorService";
            // Entries written by WriteEntryToEventLog go to the Application log.
            EventLog.Log = "Application";

            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;

            // Order matters: both storages must exist before the WCF service and statistics
            // manager, which receive them. Reading the connection strings here evaluates the
            // folder properties, so the notification and usage-stats folders are created at
            // construction time.
            _statusManager = new StatusManager();
            _notificationStorage = new NotificationStorage(DbConnectionString);
            _usageStatisticsStorage = new UsageStatisticsStorage(UserStatsDbConnectionString);
            // Built with an empty installation id; OnStart sets the real one before any unsent
            // notification is processed.
            _alertManager = new NotificationAlertManager(string.Empty);
            _wcfService = new V5MonitorWCFService(_statusManager, _notificationStorage, _usageStatisticsStorage, _settings, _alertManager);
            _statisticsManager = new StatisticsManager(_usageStatisticsStorage, _notificationStorage);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Connection string (or file name) to the DB that stores all sent notifications
        /// </summary>
        private static string DbConnectionString
        {
            get
            {
                // When the configured path is invalid, NotificationsPath is empty and Path.Combine
                // yields the bare file name. The database then opens relative to the process
                // working directory.
                // Enlist=False: under Mono a failed WCF client call leaves an ambient transaction on the
                // thread, and a connection enlisted in it would keep its lock, locking the database.
                return string.Format(@"Data Source={0};Enlist=False", Path.Combine(NotificationsPath, "Notifications.db"));
            }
        }

        /// <summary>
        /// Uses the same file name as the notification database but under UsageStatsPath, so the
        /// two stores are separate files only when the two configured folders differ. An invalid
        /// folder again leaves only the bare file name.
        /// </summary>
        private static string UserStatsDbConnectionString
        {
            get
            {
                return string.Format(@"Data Source={0};Enlist=False", Path.Combine(UsageStatsPath, "Notifications.db"));
            }
        }

        /// <summary>
        /// Notificaions queue folder path
        /// </summary>
        private static string NotificationsPath
        {
            get
            {
                // Read on every access, so each use of DbConnectionString re-reads the app setting
                // and calls CreateDirectory again.
                string path = ConfigurationManager.AppSettings["notificationsPath"];
                // A value written with %VAR% placeholders is expanded before it is checked and
                // used.
                path = System.Environment.ExpandEnvironmentVariables(path);

                // IndexOfAny returns -1 when no invalid character is present. CreateDirectory does
                // nothing if the folder already exists.
                if (path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                {
                    Directory.CreateDirectory(path);
                    return path;
                }

                // Line breaks are replaced and the text is HTML-encoded, so the logged value stays
                // on one line with markup characters escaped.
                Log.ErrorFormat("Invalid NotificationsPath: {0}", System.Web.HttpUtility.HtmlEncode(path.Replace('\n', ' ').Replace('\r', ' ')));
                return string.Empty;
            }
        }

        private static string UsageStatsPath
        {
            get
            {
                // Same steps as NotificationsPath, applied to the usageStatsPath setting.
                string path = ConfigurationManager.AppSettings["usageStatsPath"];
                path = System.Environment.ExpandEnvironmentVariables(path);

                if (path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                {
                    Directory.CreateDirectory(path);
                    return path;
                }

                Log.ErrorFormat("Invalid UsageStatsPath: {0}", System.Web.HttpUtility.HtmlEncode(path.Replace('\n', ' ').Replace('\r', ' ')));
                return string.Empty;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Deletes notifications older than passed period
        /// </summary>
        /// <param name="period">old notifications deletions period (e.g. 'forever', '1 week', '1 month', etc.)</param>
        /// <returns>Whether task succeeded</returns>
        private bool DeleteOldNotifications(string period)
        {
            // The cutoff is local now minus the period. For example, "7 days" at 10:00 passes
            // 10:00 seven days earlier to storage. Only the seven listed strings are accepted; any
            // other value logs an error and returns false. Schedule then leaves lastDeletionTime
            // unchanged and tries again on its next pass.
            var timestamp = DateTime.Now;
            switch (period)
            {
                case "1 day":
                    timestamp = timestamp.AddDays(-1);
                    break;
                case "3 days":
                    timestamp = timestamp.AddDays(-3);
                    break;
                case "7 days":
                    timestamp = timestamp.AddDays(-7);
                    break;
                case "1 month":
                    timestamp = timestamp.AddMonths(-1);
                    break;
                case "3 months":
                    timestamp = timestamp.AddMonths(-3);
                    break;
                case "6 months":
                    timestamp = timestamp.AddMonths(-6);
                    break;
                case "12 months":
                    timestamp = timestamp.AddYears(-1);
                    break;
                default:
                    Log.ErrorFormat("Failed to delete old notifications. Invalid parameter {0}", period);
                    return false;
            }

            return _notificationStorage.DeleteOldNotifications(timestamp);
        }

        private void Send(int messageid, object[] parameters, NotificationType type, NotificationSource sender,
            string database)
        {
            // Builds a notification stamped with the service process's user name and machine name,
            // and hands it to OnMessageAdd, which sends it directly to WCF clients.
            Notification message = new Notification();
            message.Type = type;
            message.Sender = sender;
            message.Parameters = parameters;
            message.User = Environment.UserName;
            message.Computer = Environment.MachineName;
            message.MessageId = messageid;
            message.Database = database;
            OnMessageAdd(message);

        }

        /// <summary>
        /// Probes the doc service with a raw TCP connect. The URL comes from the app setting, or
        /// from the built-in address when that setting is empty. Any exception, such as a DNS
        /// failure or a refused connection, is caught and gives false.
        /// </summary>
        private bool IsDocServiceConnected()
        {
            try
            {
                bool isValidURL = true;
                // Getting the URI for doc service
                var docServiceURL = string.IsNullOrEmpty(ConfigurationManager.AppSettings["EVVOTIADocService"]) ? EVVOTIADocService : ConfigurationManager.AppSettings["EVVOTIADocService"];

                // validating the URI for doc service
                if (URLValidator.ValidateURL(docServiceURL) && URLValidator.ValidateHost(docServiceURL))
                {
                    Uri uri = new Uri(docServiceURL);
                    var hostname = uri.Host;
                    var port = uri.Port;

                    // as licence and connection verification should be only for HTTP (Port 80). If any requirement on HTTPS, then port has to be changed to 443
                    if (port == 80)
                    {
                        // Only port 80 is probed, against the first resolved address. A failed
                        // connect throws and ends in the catch.
                        var hostEntries = Dns.GetHostAddresses(hostname);
                        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        socket.Connect(hostEntries[0], port);
                    }
                    else
                    {
                        // if scheme other than http then licence checks is not needed. It will return true
                        isValidURL = false;
                    }
                }
                return isValidURL;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Scheduler thread body; it loops until ContinueScheduler is false, doing one pass per
        /// wake-up.
        /// </summary>
        private void Schedule()
        {
            while (ContinueScheduler)
            {
                var validateTime = new DateTime();

                var keepNotifications = string.Empty;
                // Takes a snapshot of the time of day and the retention setting under the lock,
                // because OnSettingSet may replace them from a WCF thread.
                lock (lockerSettings)
                {
                    validateTime = _settings.ValidateTime;

                    // keep relative date but just update time portion (don't want date portion in the past)
                    validateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, validateTime.Hour, validateTime.Minute,
                            validateTime.Second);

                    keepNotifications = _settings.KeepNotifications;
                }

                var lastValidation = _settings.LastValidation;

                // Minutes since today's validation time. For example, ValidateTime 09:00 and now
                // 09:01:30 gives 1.5, which is inside the 0..2 window, so the tasks run unless
                // LastValidation falls within the last 2 minutes. At 08:59 the value is -1 and the
                // window test fails.
                var difference = (DateTime.Now - validateTime).TotalMinutes;
                // True while the last validation is at most one day old. Once it turns false, the
                // tasks run on the next pass whatever the window, which catches up a missed day.
                var desiredValidationTime = (DateTime.Now - lastValidation).TotalDays <= 1;
                // proceed with licence task if it is within the window of 2 minutes after the validation time and the last validation was more than 2 minutes ago
                // or
                // proceed with licence task if last validation was more than 24 hours ago
                if ((difference >= 0 && difference <= 2 && (DateTime.Now - lastValidation).TotalMinutes > 2) || !desiredValidationTime)
                {

                    // ScheduleMissed is logged as true only when the window has passed and the
                    // last run is more than a day old.
                    Log.InfoFormat("Licence Validation scheduled tasks - started. LastValidation : {0} ValidateTime : {1} ActualExecutionTime : {2}, ScheduleMissed : {3}", _settings.LastValidation,
                        validateTime, DateTime.Now, difference > 2 && !desiredValidationTime);

                    // LastValidation is stamped and saved before the tasks start. Later passes
                    // inside the same window then see a recent LastValidation and skip.
                    _settings.LastValidation = DateTime.Now;
                    SaveConfiguration();
                    
                    Log.Info("Attempting SendValidateLicence");
                    _wcfService.SendValidateLicence();

                    Log.InfoFormat("Attempting to Download, Install and Register Licensed Procedures");
                    _wcfService.DownloadAndInstallLicensedProcedure();

                    Log.InfoFormat("Attempting Licensed Procedures expiry notifications");
                    _wcfService.SendLicensedProcedureExpiryNotifications();

                    // Uses the shared token, so a Cancel from StopScheduler can end this send.
                    _wcfService.SendUsageStats(_statisticsManager, _cancellationTokenSource.Token);

                    Log.InfoFormat("Licence Validation scheduled tasks - completed.");

                    Log.InfoFormat("Attempting to Download and Install V5 Updates");
                    _wcfService.DownloadAndInstallV5Updates();
                }

                // allow the checks for the V5 updates installation
                _wcfService.SendInstalledV5UpdatesNotifications();

                // Delete old notifications
                var now = DateTime.Now;
                // Purges at most once per calendar day. lastDeletionTime only moves forward when
                // DeleteOldNotifications succeeds, so a failed purge is retried a minute later. An
                // empty or "forever" setting never purges.
                if (lastDeletionTime.Date != now.Date && keepNotifications.Length > 0 && keepNotifications != "forever")
                {
                    if (DeleteOldNotifications(keepNotifications))
                        lastDeletionTime = now;
                }

                lock (lockerScheduler)
                {
                    // Sleeps for up to one minute. Monitor.Wait releases lockerScheduler while
                    // waiting, and a Pulse from StopScheduler ends the wait early so the loop
                    // re-checks ContinueScheduler.
                    Monitor.Wait(lockerScheduler, TimeSpan.FromMinutes(1));
                }
            }
        }

        /// <summary>
        /// Starts licences validation scheduler
        /// </summary>
        /// <returns></returns>
        private bool StartScheduler()
        {
            // Sets the flag before starting the thread so the loop condition holds on its first
            // check. Returns false only if creating or starting the thread throws; OnStart does
            // not look at the result.
            try
            {
                Log.Info("Starting Scheduler...");
                ContinueScheduler = true;
                ThreadScheduler = new Thread(Schedule);
                ThreadScheduler.Start();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start scheduler. " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Stop licences validation scheduler
        /// </summary>
        private void StopScheduler()
        {
            // Does nothing if the scheduler was never started, for example when OnStart stopped
            // early.
            if (ThreadScheduler != null)
            {
                Log.Info("V5 Monitor Notification listener is stopping...");
                ContinueScheduler = false;
                // Stop is flagged and the token cancelled before the last stats send, which ends a
                // send the scheduler has under way; the send below is not cancelled.
                _cancellationTokenSource.Cancel();

                //Force send the latest UsageStats during shutdown.
                _wcfService.SendUsageStats(_statisticsManager, CancellationToken.None);

                Log.InfoFormat("V5 Monitor - Send UnsentNotifications before V5 Monitor stops...");
                var isEmailConsent = _notificationStorage.GetEmailNotificationConsent();
                // Unsent notifications are processed at shutdown only when consent is stored and
                // true; a null consent counts as no.
                if (isEmailConsent != null && isEmailConsent.Value && _alertManager.AnyUnSentNotifications)
                {
                    _alertManager.ProcessUnSentNotification();
                }                
                      
                lock (lockerScheduler)
                {
                    // Wakes the scheduler thread if it is sleeping in its one-minute wait.
                    Monitor.Pulse(lockerScheduler);
                }

                // Blocks until the current pass finishes and the loop sees ContinueScheduler
                // false, so the later steps in OnStop do not run alongside the scheduler thread.
                ThreadScheduler.Join();
            }
        }

        /// <summary>
        /// Wrapper for logging in application event log
        /// </summary>
        /// <param name="txt"></param>
        private void WriteEntryToEventLog(string txt)
        {
            // Write failures are only logged, so event-log problems do not throw out of startup or
            // shutdown.
            try
            {
                EventLog.WriteEntry(txt);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to write to Event Log. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Loads configuration
        /// </summary>
        private void LoadConfiguration()
        {
            // Copies the serviceSettings section into _settings field by field. A new setting
            // needs a line here and in SaveConfiguration to survive a restart. An exception is
            // logged and keeps whatever fields were already assigned.
            try
            {
                var systemConfiguration = ConfigurationSystem.GetSystemConfiguration();
                var config = ConfigurationSystem.GetSection<V5MonitorConfigurationSection>(systemConfiguration, "serviceSettings");
                _settings.ShowTime = config.ShowTime;
                _settings.PopupLicenceNotification = config.PopupLicenceNotification;
                _settings.PopupDataUpdateNotification = config.PopupDataUpdateNotification;
                _settings.PopupQuickUpdateNotification = config.PopupQuickUpdateNotification;
                _settings.PopupSystemNotification = config.PopupSystemNotification;
                _settings.PopupWLTPNotification = config.PopupWLTPNotification;
                _settings.PopupLicensedProcedureNotification = config.PopupLicensedProcedureNotification;
                _settings.PopupV5UpdateNotification = config.PopupV5UpdateNotification;

                DateTime validateTime = DateTime.Now;
                // If the text does not parse, _settings.ValidateTime keeps its existing value; the
                // local initialiser is overwritten by TryParse either way.
                if (DateTime.TryParse(config.ValidateTime, out validateTime))
                {
                    _settings.ValidateTime = validateTime;
                }

                DateTime lastValidationTime;
                if (DateTime.TryParse(config.LastValidation, out lastValidationTime))
                {
                    _settings.LastValidation = lastValidationTime;
                }

                _settings.KeepNotifications = config.KeepNotifications;
                _settings.CheckForV5Updates = config.CheckForV5Updates;

                // Notification settings
                _settings.RelayNotifications = config.RelayNotifications;
                _settings.RelayServer = config.RelayServer;
                _settings.RelayPort = config.RelayPort;
                _settings.RelayRetryInterval = config.RetryInterval;
                _settings.RelayLicenceNotification = config.RelayLicenceNotification;
                _settings.RelayDataUpdateNotification = config.RelayDataUpdateNotification;
                _settings.RelayQuickUpdateNotification = config.RelayQuickUpdateNotification;
                _settings.RelaySystemNotification = config.RelaySystemNotification;
                _settings.RelayWLTPNotification = config.RelayWLTPNotification;
                _settings.RelayLicensedProcedureNotification = config.RelayLicensedProcedureNotification;
                _settings.RelayV5UpdateNotification = config.RelayV5UpdateNotification;

                // Consent and installation id come from the notification database rather than the
                // section, so storage Init must have run first, which OnStart ensures.
                _settings.NotificationConsent = _notificationStorage.GetEmailNotificationConsent();
                _settings.InstallationId = _notificationStorage.GetInstallationId();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load settings. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves configuration
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                // Reads the section, overwrites it from _settings and saves it. Consent and
                // installation id are not written back because they live in the database.
                var systemConfiguration = ConfigurationSystem.GetSystemConfiguration();
                var config = ConfigurationSystem.GetSection<V5MonitorConfigurationSection>(systemConfiguration, "serviceSettings");
                config.ShowTime = _settings.ShowTime;
                config.PopupLicenceNotification = _settings.PopupLicenceNotification;
                config.PopupDataUpdateNotification = _settings.PopupDataUpdateNotification;
                config.PopupQuickUpdateNotification = _settings.PopupQuickUpdateNotification;
                config.PopupSystemNotification = _settings.PopupSystemNotification;
                config.PopupWLTPNotification = _settings.PopupWLTPNotification;
                config.PopupLicensedProcedureNotification = _settings.PopupLicensedProcedureNotification;
                config.PopupV5UpdateNotification = _settings.PopupV5UpdateNotification;

                // Only hours and minutes are saved, so seconds are lost across a restart; for
                // example, 09:30:45 is stored as 09:30.
                config.ValidateTime = _settings.ValidateTime.ToString("HH:mm");
                // The "u" format gives a sortable text such as yyyy-MM-dd HH:mm:ssZ, which
                // LoadConfiguration parses back with DateTime.TryParse.
                config.LastValidation = _settings.LastValidation.ToString("u");
                config.KeepNotifications = _settings.KeepNotifications;
                config.CheckForV5Updates = _settings.CheckForV5Updates;

                config.RelayNotifications = _settings.RelayNotifications;
                config.RelayServer = _settings.RelayServer;
                config.RelayPort = _settings.RelayPort;
                config.RetryInterval = _settings.RelayRetryInterval;
                config.RelayLicenceNotification = _settings.RelayLicenceNotification;
                config.RelayDataUpdateNotification = _settings.RelayDataUpdateNotification;
                config.RelayQuickUpdateNotification = _settings.RelayQuickUpdateNotification;
                config.RelaySystemNotification = _settings.RelaySystemNotification;
                config.RelayWLTPNotification = _settings.RelayWLTPNotification;
                config.RelayLicensedProcedureNotification = _settings.RelayLicensedProcedureNotification;
                config.RelayV5UpdateNotification = _settings.RelayV5UpdateNotification;
                ConfigurationSystem.Save(config);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save settings. " + ex.Message, ex);
            }
        }
        #endregion

        #region Overridden methods
        /// <summary>
        /// Overriden method that is called by windows service manager to start a service
        /// </summary>
        /// <param name="args">service startup parameters</param>
        protected override void OnStart(string[] args)
        {
            // Startup runs in a fixed order: storage, settings, pending notifications, status
            // manager, WCF service, listener, then the background work. Each hard failure sets an
            // exit code, stops the service and returns before the later steps.
            WriteEntryToEventLog("Starting V5 Monitor Service");
            Log.Info("Starting V5 Monitor service...");

            // Set the request time for service to start. Default is 30 sec. (Mono's mono-service has no such time, nor the call.)
            if (Type.GetType("Mono.Runtime") == null) RequestAdditionalTime(20000);

            Log.InfoFormat("Initialising Notifications DB Storage...");
            // The result is kept to decide below whether the corrupted-database path is needed.
            bool inited = _notificationStorage.Init();

            // Fetch the Installation Id (Current - DB; or Legacy - Registry)
            var installationId = _notificationStorage.GetInstallationId();
            // Must be set before ProcessUnSentNotification runs further down.
            _alertManager.InstallationId = installationId;

            Log.InfoFormat("Loading V5 Monitor service settings...");
            // LoadConfiguration reads consent and installation id from storage, so it must come
            // after Init.
            LoadConfiguration();

            Log.InfoFormat("V5 Installation Id = {0}", installationId);
            Log.InfoFormat("V5 Notification User Consent = {0}", _notificationStorage.GetEmailNotificationConsent());
            Log.Info("Initialising Usage Statistics DB Storage...");
            // A failed usage-stats Init is not fatal; it only skips the success log below.
            bool isUsageStatsInited = _usageStatisticsStorage.Init();
            _alertManager.NotificationStorage = _notificationStorage;

            if (!inited)
            {
                // The file is deleted and Init retried once only when storage reports Corrupted;
                // any other failure goes straight to stopping.
                if (_notificationStorage.Corrupted)
                {
                    try
                    {
                        WriteEntryToEventLog("The EVVOTIA Notifications database is corrupted. The Notifications.db file will be deleted and re-created.");
                        Log.Error("The EVVOTIA Notifications database is corrupted. The Notifications.db file will be deleted and re-created.");

                        // The path is rebuilt from NotificationsPath, the same folder the
                        // connection string points at.
                        File.Delete(Path.Combine(NotificationsPath, "Notifications.db"));

                        inited = _notificationStorage.Init();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to delete corrupted Notifications.db file", ex);
                    }
                }
                if (!inited)
                {
                    Log.Error("Failed to initialise V5 Monitor Notification storage. V5 Monitor Service will be stopped.");
                    WriteEntryToEventLog("Failed to initialise V5 Monitor Notification storage. V5 Monitor Service will be stopped.");
                    ExitCode = 84; // SQlite error
                    Stop(); // When storage can't be initialized we stop the service
                    return;
                }
            }
            
            Log.Info("Notification storage successfully initialised. " + System.Web.HttpUtility.HtmlEncode(DbConnectionString.Replace('\n', ' ').Replace('\r', ' ')));


            Log.Info("Checking for any failed notifications in the DB Storage...");

            // implementing the Startup alert manager
            // Sending the pending notification first
            _alertManager.ProcessUnSentNotification();

            if (isUsageStatsInited!=false)
            {
                Log.Info("UsageStatisics storage successfully initialised. " + System.Web.HttpUtility.HtmlEncode(UserStatsDbConnectionString.Replace('\n', ' ').Replace('\r', ' ')));
            }

            // Runs only after notification storage is usable and pending notifications have been
            // processed.
            if (!_statusManager.Load())
            {
                var msg = "Failed to initialise Status Manager. V5 Monitor Service will be stopped.";
                Log.Error(msg);
                WriteEntryToEventLog(msg);
                ExitCode = 1610; // CONFIG_INVALID
                Stop(); // When storage can't be initialized we stop the service
                return;
            }

            Log.Info("Starting WCF Service ...");
            // Handlers are attached before Start so the WCF service can raise settings, consent
            // and relay events as soon as it accepts clients.
            _wcfService.SettingsSet += OnSettingSet;
            _wcfService.NotificationSettingsSet += OnNotificationConsentSettingSet;
            _wcfService.OnRelayNotification += RelayNotification;
            if (!_wcfService.Start())
            {
                var msg = "Failed to initialise EVVOTIA V5 Monitor WCF Service. V5 Monitor Service will be stopped.";
                Log.Error(msg);
                WriteEntryToEventLog(msg);
                ExitCode = 611; // SERVICE_NOT_ACTIVE
                Stop(); // When WCF Service can't be initialized we stop the service
                return;
            }

            Log.Info("EVVOTIA V5 Monitor WCF Service successfully initialised.");
            // Doc-service failure and status-change handlers are wired only after Start succeeds.
            _wcfService.OnDocServiceFail += _wcfService.SendDocServiceFailNotification;

            _statusManager.OnStatusChanged += _wcfService.SendStatusChanged;

            // Listener events are attached before StartListening so the first incoming
            // notifications, statistics and licence codes have a handler.
            NotificationListener.NotificationAdded += OnMessageAdd;
            NotificationListener.StatsAdded += OnStatsAdded;
            NotificationListener.LicenceCodeSent += OnLicenceCodeSent;

            if (!NotificationListener.StartListening(V5Settings.ListenNotificationPort))
            {
                var msg = "Failed to initialise EVVOTIA Monitor Notification listener. V5 Monitor Service will be stopped.";
                Log.Error(msg);
                WriteEntryToEventLog(msg);
                ExitCode = 611; // SERVICE_NOT_ACTIVE
                Stop(); // When listener can't be initialized we stop the service
                return;
            }
            Log.Info("EVVOTIA Notification listener started. ");

            // Starts only after storage, the WCF service and the listener are up. If the last
            // validation is more than a day old, its first pass runs the daily tasks at once.
            StartScheduler();

            // Validate Proxy
            ValidateProxy();

            // This startup run is separate from the daily run in Schedule.
            DownloadAndInstallLicensedProcedure();

            lock (lockerSettings)
            {
                // Called under lockerSettings, as in OnSettingSet, so it reads the relay settings
                // consistently.
                SetRelayTimer();
            }
        }

        private void DownloadAndInstallLicensedProcedure()
        {
            if(_wcfService != null)
            {
                Log.InfoFormat("V5MonitorService::DownloadAndInstallLicensedProcedure started.");
                _wcfService.DownloadAndInstallLicensedProcedure();
                Log.InfoFormat("V5MonitorService::DownloadAndInstallLicensedProcedure completed.");
            }
        }

        /// <summary>
        /// Detects a proxy that asks for credentials and tries stored proxy settings until the
        /// probe stops asking.
        /// </summary>
        private void ValidateProxy()
        {
            try
            {
                // Used only as a probe target for proxy authentication.
                var documentServiceAddress = "https://www.company.example";
                if (ProxyHelper.IsProxyCredentialsRequired(documentServiceAddress))
                {
                    Log.Info("Detected Proxy credentials required");
                    var dUNetworkProxySettings = new DUNetworkProxySettings();
                    // Proxy settings from the data-update configuration are tried first.
                    var userProxyCerification = dUNetworkProxySettings.GetProxyConfiguration();

                    ProxyHelper.ApplyProxySettings(userProxyCerification);

                    if (!ProxyHelper.IsProxyCredentialsRequired(documentServiceAddress))
                    {
                        Log.Info("Proxy settings successfully applied");
                        return;
                    }
                    else
                    {
                        // Otherwise each stored V5 proxy configuration is applied in turn until
                        // the probe no longer asks for credentials. If none works, the last one
                        // applied stays in effect.
                        var v5NetworkProxySettings = new V5NetworkProxySettings();
                        var userProxyDetails = v5NetworkProxySettings.GetProxyConfigurations();

                        foreach (var userProxyCredential in userProxyDetails)
                        {
                            ProxyHelper.ApplyProxySettings(userProxyCredential);

                            if (!ProxyHelper.IsProxyCredentialsRequired(documentServiceAddress))
                            {
                                Log.Info("Proxy settings successfully applied");
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and startup continues.
                Log.Error("Exception thrown during the proxy validation", ex);
            }
        }

        private void OnStatsAdded(int license, string key, string details)
        {
            // An empty or null details string chooses AddStats; anything else is passed on with
            // AddStatsWithDetails.
            if (string.IsNullOrEmpty(details))
            {
                _wcfService.AddStats(license, key);
            }
            else
            {
                _wcfService.AddStatsWithDetails(license, key, details);
            }
        }

        private void OnLicenceCodeSent(int licence, string licenceCode)
        {
            // Logs only whether a code arrived, never the code itself. Empty or null codes are
            // dropped.
            Log.Error($"V5MonitorService:OnLicenceCodeSent:licenceCode provided - {!string.IsNullOrEmpty(licenceCode)}");
            if (!string.IsNullOrEmpty(licenceCode))
            {
                _wcfService.SendLicenceCode(licence, licenceCode);
            }
        }


        /// <summary>
        /// Overriden method that is called by windows service manager to stop a service
        /// </summary>
        protected override void OnStop()
        {
            // Detaches the stats and licence-code handlers, then stops the scheduler, the timers,
            // the WCF service and the listener.
            Log.Info("V5 Monitor Service is stopping...");
            WriteEntryToEventLog("V5 Monitor Service is stopping");

            NotificationListener.StatsAdded -= OnStatsAdded;
            NotificationListener.LicenceCodeSent -= OnLicenceCodeSent;

            // StopScheduler still sends through _wcfService, so it must run before
            // _wcfService.Stop.
            StopScheduler();
            StopTimers();

            _wcfService.Stop();
            NotificationListener.StopListening();
        }
        #endregion
        /// <summary>
        /// Entry point of the service. Start WCF Host and Listener.
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            // Run blocks until the service control manager stops the service.
            ServiceBase.Run(new V5MonitorService());
        }

        /// <summary>
        /// Callback that is called when new notification was added. Sends it to client via WCF callback
        /// </summary>
        /// <param name="message">notification</param>
        private void OnMessageAdd(Notification message)
        {
            // Common sink for listener notifications and Send; every message goes to the WCF
            // service for connected clients.
            _wcfService.SendNotification(message);
        }

        /// <summary>
        /// Relay a notification to master notification service
        /// </summary>
        /// <param name="message"></param>
        private bool RelayNotification(Notification message)
        {
            // Returns true only when the master accepted the notification. A refused relay or an
            // exception sets the relay-fail flag in storage. The disabled, filtered and local
            // cases return false without touching the flag. Called both by the WCF service's relay
            // event and by the relay timer.
            try
            {
                bool relayNotifications;
                string relayServer;
                int relayPort;
                bool relayLicenceNotification;
                bool relayDataUpdateNotification;
                bool relayQuickUpdateNotification;
                bool relaySystemNotification;
                bool relayWLTPNotification;
                bool relayLPNotification;
                bool relayV5UpdateNotification;

                // Copies all relay settings under one lock so a concurrent OnSettingSet cannot
                // produce a mix of old and new values.
                lock (lockerSettings)
                {
                    relayNotifications = _settings.RelayNotifications;
                    relayServer = _settings.RelayServer;
                    relayPort = _settings.RelayPort;
                    relayLicenceNotification = _settings.RelayLicenceNotification;
                    relayDataUpdateNotification = _settings.RelayDataUpdateNotification;
                    relayQuickUpdateNotification = _settings.RelayQuickUpdateNotification;
                    relaySystemNotification = _settings.RelaySystemNotification;
                    relayWLTPNotification = _settings.RelayWLTPNotification;
                    relayLPNotification = _settings.RelayLicensedProcedureNotification;
                    relayV5UpdateNotification = _settings.RelayV5UpdateNotification;
                }

                // check if notification relaying is enabled
                if (!relayNotifications)
                {
                    return false;
                }

                // check if notification by sender is to be relayed
                if ((message.Sender == NotificationSource.Licence && !relayLicenceNotification) ||
                    (message.Sender == NotificationSource.DataUpdate && !relayDataUpdateNotification) ||
                    (message.Sender == NotificationSource.QuickUpdate && !relayQuickUpdateNotification) ||
                    (message.Sender == NotificationSource.System && !relaySystemNotification) ||
                    (message.Sender == NotificationSource.WLTP && !relayWLTPNotification) ||
                    (message.Sender == NotificationSource.LicensedProcedure && !relayLPNotification) ||
                    (message.Sender == NotificationSource.V5Update && !relayV5UpdateNotification))
                {
                    // A sender whose relay switch is off is not relayed. Senders not listed here
                    // are always relayed while relaying is on.
                    return false;
                }

                // avoid relaying when master machine is local
                if (IsLocalIpAddress(relayServer))
                {
                    Log.ErrorFormat("Master machine {0} is local. Notification Relaying is skipped.", relayServer);
                    return false;
                }

                Log.InfoFormat("Relaying the notification {0} to the Master server", message.ID);

                // create proxy to master service for relaying
                var netTcpBinding = new NetTcpBinding(SecurityMode.None);
                var endpointAddress = new EndpointAddress(string.Format("net.tcp://{0}:{1}/V5MonitorService", relayServer, relayPort));
                // OpenChannel hands back the channel factory through the out parameter, and the
                // factory is closed after the single call.
                var client = Client.OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(netTcpBinding, endpointAddress), out var factory);

                // relay for delivery to alert service
                bool relayed = client.AddRelayNotification(message);
                factory.Close();
                if (!relayed)
                {
                    // The fail mark is set on the passed object as well as in storage.
                    message.RelayFail = true;
                    Log.Error("Failed to relay a notification");
                    _notificationStorage.SetRelayFailFlag((int)message.ID, true);
                    return false;
                }

                // A successful relay clears the stored flag.
                _notificationStorage.SetRelayFailFlag((int)message.ID, false);
                Log.InfoFormat("The notification {0} relayed", message.ID);
                return true;
            }
            catch (Exception ex)
            {
                message.RelayFail = true;
                _notificationStorage.SetRelayFailFlag((int)message.ID, true);
                Log.Error("Failed to relay a notification. " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Determines if a host is the same machine
        /// </summary>
        private static bool IsLocalIpAddress(string host)
        {
            // True when any address of host is a loopback address or equals an address of this
            // machine; for example, "localhost" resolves to loopback. Resolution errors are
            // swallowed and give false, so relaying then goes ahead.
            try
            {
                // get host IP addresses
                IPAddress[] hostIPs = Dns.GetHostAddresses(host);
                // get local IP addresses
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                // test if any host IP equals to any local IP or to localhost
                foreach (IPAddress hostIP in hostIPs)
                {
                    // is localhost
                    if (IPAddress.IsLoopback(hostIP))
                        return true;
                    // is local address
                    foreach (IPAddress localIP in localIPs)
                    {
                        if (hostIP.Equals(localIP))
                            return true;
                    }
                }

            }
            catch { }
            return false;
        }

        /// <summary>
        /// Sets up notifications relay ietinery
        /// </summary>
        private void SetRelayTimer()
        {
            try
            {
                // All callers hold lockerSettings, so these reads of _settings need no lock of
                // their own.
                if (_settings.RelayNotifications)
                {
                    if (_replayTimer == null)
                    {
                        // Created once. The first run and the period both equal RelayRetryInterval
                        // minutes, so 5 gives a first attempt 5 minutes after creation and then
                        // one every 5.
                        _replayTimer = new Timer(o =>
                        {
                            Log.Info("Relaying undelivered notifications...");
                            // Pauses the timer for the length of a drain so the next tick cannot
                            // re-enter it. The null checks cover the timer being disposed and set
                            // to null meanwhile.
                            if (_replayTimer != null)
                                _replayTimer.Change(Timeout.Infinite, Timeout.Infinite); // wait till we're done

                            // Relays stored unrelayed notifications one at a time and stops at the
                            // first failure, leaving the rest for the next tick.
                            Notification message = _notificationStorage.GetNotRelayNotification();
                            while (message != null)
                            {
                                if (!RelayNotification(message))
                                    break;
                                message = _notificationStorage.GetNotRelayNotification();
                            }

                            if (_replayTimer != null)
                            {
                                int relayRetryInterval;
                                // Re-reads the interval under the lock so a change made during the
                                // drain applies to the re-armed timer.
                                lock (lockerSettings)
                                {
                                    relayRetryInterval = _settings.RelayRetryInterval;
                                }

                                _replayTimer.Change(TimeSpan.FromMinutes(relayRetryInterval),
                                    TimeSpan.FromMinutes(relayRetryInterval));
                            }
                        }, null, TimeSpan.FromMinutes(_settings.RelayRetryInterval),
                            TimeSpan.FromMinutes(_settings.RelayRetryInterval));
                    }
                    else
                    {
                        // An existing timer is only re-armed, so a changed interval counts from
                        // now.
                        _replayTimer.Change(TimeSpan.FromMinutes(_settings.RelayRetryInterval),
                            TimeSpan.FromMinutes(_settings.RelayRetryInterval));
                    }
                }
                else
                {
                    if (_replayTimer != null)
                    {
                        // Switching relaying off disposes the timer; a later switch back on
                        // creates a new one.
                        _replayTimer.Dispose();
                        _replayTimer = null;
                        Log.Info("Relay timer stopped.");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("Failed to set Relay timer. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Stop tasks that uses timer
        /// </summary>
        private void StopTimers()
        {
            try
            {
                // Each timer is disposed and set to null. Clearing _replayTimer lets a running
                // relay callback skip re-arming it.
                if (_autoRecoveryDUTimer != null)
                {
                    _autoRecoveryDUTimer.Dispose();
                    _autoRecoveryDUTimer = null;
                    Log.Info("Data Update auto-recovery timer stopped.");
                }

                if (_replayTimer != null)
                {
                    _replayTimer.Dispose();
                    _replayTimer = null;
                    Log.Info("Relay timer stopped.");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to stop DU Auto-recovery timer. " + ex.Message, ex);
            }
        }

        private void OnNotificationConsentSettingSet(bool canSend)
        {
            // Consent is stored as the bool's text, True or False, both as a database parameter
            // and through SetParameterToRegistry.
            _notificationStorage.SetParameter(NotificationConsent, canSend.ToString());
            _notificationStorage.SetParameterToRegistry(NotificationConsent, canSend.ToString());
        }

        /// <summary>
        /// Callback when settings is set from WCF. Processes the new settings
        /// </summary>
        /// <param name="settings">new settings</param>
        private void OnSettingSet(V5MonitorConfiguration settings)
        {
            // if validation time has changed then the task should be started at the validation time on the next day (avoids problems of scheduled validation triggering immediately as the validation is intended for a past time e.g. if necessary several hours ago)
            if (_settings.ValidateTime != settings.ValidateTime)
            {
                // apply date (today) to settings.ValidateTime
                var validateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, settings.ValidateTime.Hour,
                        settings.ValidateTime.Minute, settings.ValidateTime.Second, DateTimeKind.Utc);
                // validateTime is today's date with the new clock time, tagged as UTC. If it is
                // still ahead of UTC now, it moves back one day; it is then converted to local
                // time and stored as LastValidation. For example, a new time of 18:00 with UTC now
                // at 12:00 gives yesterday 18:00 UTC, while 06:00 gives today 06:00 UTC.
                settings.LastValidation = validateTime > DateTime.UtcNow ? validateTime.AddDays(-1).ToLocalTime() : validateTime.ToLocalTime();
            }
            // Clients never send LastValidation (it is no DataMember), so otherwise the service's own stays.
            else settings.LastValidation = _settings.LastValidation;

            lock (lockerSettings)
            {
                // Replaces the shared values under the lock. SetRelayTimer then applies the new
                // relay switch and interval at once.
                _settings.CopyPropertyValues(settings);

                SetRelayTimer();
            }

            // Saved after the lock is released.
            SaveConfiguration();
        }
        #region Windows auto-generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "V5MonitorService";
        }
        #endregion
    }
}
