/*
 * Exposes the monitor over WCF net.tcp and acts as the hub for notifications, usage statistics,
 * licensing and update installs. Start hosts this one instance, so all clients share its fields.
 * Clients call Subscribe to register a callback, and the broadcast methods push messages to those
 * callbacks. SendNotification stores each incoming notification, forwards it to subscribers,
 * raises OnRelayNotification, updates status and may send an email alert. The licence number and
 * code kept in properties are used by the procedure download and update check, and the
 * comma-separated "V5Updates" parameter holds installed patches until
 * SendInstalledV5UpdatesNotifications reports each one.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Reflection;
using log4net;
using EVVOTIA.V5.V5Monitor.Service.Services;
using System.Threading;
using System.IO;
using DocService;
using EVVOTIA.V5.V5Monitor.Shared.Service;
using EVVOTIA.V5.V5Monitor.Shared;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Configuration;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Manager;
using EVVOTIA.V5.Shared.Settings.Model;
using System.Text.RegularExpressions;
using EVVOTIA.V5.Shared.Model;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Single instance mode is required because Start hands this already-built object to
    /// ServiceHost. Multiple concurrency lets client calls run in parallel on it, so the subscriber
    /// map and the alert flag are guarded by locks.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class V5MonitorWCFService : IV5MonitorService, IV5MonitorServiceBase, IV5StatsService
    {
        /// <summary>
        /// Fallback doc service address, used only when the "EVVOTIADocService" app setting is null
        /// or empty, as in DownloadAndInstallLicensedProcedure and CheckForV5Updates.
        /// </summary>
        const string EVVOTIADocService = "https://clientdocuments.example/DocService/DocService.svc";
        /// <summary>
        /// Static, so only one host exists per process: Start closes any previous host before
        /// building a new one, and Stop closes it and sets this back to null.
        /// </summary>
        internal static ServiceHost ctrlServiceHost = null;
        /// <summary>
        /// Maps each client's callback proxy to the user it subscribed as. DeleteOfflineSubscribers
        /// and Unsubscribe replace the whole dictionary, so every read or write happens under
        /// lock(typeof(V5MonitorWCFService)).
        /// </summary>
        private static Dictionary<IMessageCallback, UserInfo> subscribers = new Dictionary<IMessageCallback, UserInfo>();
        /// <summary>
        /// Instance lock used only around the email alert step of SendNotification, so the
        /// unsent-notification flag is checked and replayed by one call at a time. It is separate
        /// from the type lock that guards subscribers.
        /// </summary>
        private readonly object ThisLock = new object();

        /// <summary>
        /// Filter data for one subscriber: IsAdmin lets AddMessage deliver every notification, and
        /// User is matched against Notification.User and passed to StatusManager.GetStatus.
        /// </summary>
        private class UserInfo
        {
            public UserInfo()
            {
            }

            public UserInfo(string user, bool isAdmin)
            {
                this.User = user;
                this.IsAdmin = isAdmin;
            }

            public string User { get; set; }

            public bool IsAdmin { get; set; }
        }

        /// <summary>
        /// Raised with the address that was tried whenever a doc service reachability check or a
        /// doc service operation reports failure, from SendUsageStats,
        /// DownloadAndInstallLicensedProcedure, CheckForV5Updates and ConnectToDocService.
        /// </summary>
        public delegate void DocServiceFailMsgHandler(string docServiceUrl);
        public event DocServiceFailMsgHandler OnDocServiceFail;

        /// <summary>
        /// A notification with this id is first passed to SendTestAPIAlert, and it is left out of
        /// the later ProcessNotification call, so one such notification gives one alert.
        /// </summary>
        const int NotificationSvcConnectionSucceedMessageId = 61124;
        /// <summary>
        /// A notification with this id is stored, broadcast and given to status processing, but it
        /// never starts the email alert step.
        /// </summary>
        const int NotificationSvcConnectionFailedMessageId = 61125;
        /// <summary>
        /// Receiving a notification with this id sets _duUninstalled, and SendNotification then
        /// drops any later notification from the data update service.
        /// </summary>
        const int DuUninstalled = 52605;

        /// <summary>
        /// Holds the encrypted code after SendLicenceCode and the decrypted, suffix-checked code
        /// after ConnectToDocService. Which form it has depends on which of the two ran last.
        /// </summary>
        public string LicenceCode { get; set; }

        /// <summary>
        /// Kept in memory only; when empty, GetLicenceNumber asks DataUpdateProxy each time
        /// instead.
        /// </summary>
        public string LicenceNumber { get; set; }

        /// <summary>
        /// Only ever set to true in this class, so once set it lasts for the life of this instance.
        /// </summary>
        private bool _duUninstalled;

        private readonly StatusManager _statusMngr;
        private readonly NotificationStorage _storage;
        private readonly UsageStatisticsStorage _usageStatisticsStorage;
        private readonly V5MonitorConfiguration _settings;
        private readonly NotificationAlertManager _alertMgr;

        /// <summary>
        /// Stores the shared collaborators without checking them; GetStatus, AddRelayNotification,
        /// AddStats and AddStatsWithDetails test their own dependency for null before use.
        /// </summary>
        public V5MonitorWCFService(
            StatusManager statusMngr,
            NotificationStorage storage,
            UsageStatisticsStorage usageStatisticsStorage,
            V5MonitorConfiguration settings, 
            NotificationAlertManager alertMgr)
        {
            _statusMngr = statusMngr;
            _storage = storage;
            _usageStatisticsStorage = usageStatisticsStorage;
            _alertMgr = alertMgr;
            _settings = settings;
        }

        /// <summary>
        /// Ping operation: reaching this method at all shows the host is up, so it has nothing else
        /// to do.
        /// </summary>
        public bool IsAlive()
        {
            return true;
        }

        public void ClearInfoNotifications()
        {
            _statusMngr.ClearInfoNotifications();
        }

        /// <summary>
        /// Raised by SaveSettings; this class does not persist settings itself, handlers of this
        /// event do.
        /// </summary>
        public delegate void SettingsHandler(V5MonitorConfiguration message);
        public event SettingsHandler SettingsSet;

        /// <summary>
        /// Raised by SaveNotificationConsentSettings with the consent value the client sent.
        /// </summary>
        public delegate void NotificationSettingsHandler(bool canSend);
        public event NotificationSettingsHandler NotificationSettingsSet;
        /// <summary>
        /// Raised by SendNotification after storing and broadcasting; its bool result is not read.
        /// </summary>
        public event RelayHandler OnRelayNotification;

        public delegate bool RelayHandler(Notification message);

        /// <summary>
        /// Builds and opens the host and returns false instead of throwing, so the caller decides
        /// what a failed start means.
        /// </summary>
        internal bool Start()
        {
            try
            {
                // Closing the previous host first frees the listen port for the new host to take.
                if (ctrlServiceHost != null) { ctrlServiceHost.Close(); }

                // The addresses are the clients' exactly (no trailing "/"), and all endpoints share one
                // binding and one listen address: under Mono net.tcp answers only an exact address,
                // and a second listener on the port fails.
                var address = String.Format("net.tcp://localhost:{0}/V5MonitorService", V5Settings.ListenV5MonitorServicePort);

                // The stats contract gets its own logical address but is given the monitor address
                // as its listen address, so both contracts share one listener.
                var address2 = String.Format("net.tcp://localhost:{0}/V5StatsService", V5Settings.ListenV5MonitorServicePort);
                ctrlServiceHost = new ServiceHost(this, new Uri[] { new Uri(address) });
                // Security is off and both size limits are Int32.MaxValue (2147483647), so large
                // notification lists or settings objects are not rejected for size.
                var binding = new NetTcpBinding(SecurityMode.None) { MaxBufferSize = Int32.MaxValue, MaxReceivedMessageSize = 2147483647 };
                ctrlServiceHost.AddServiceEndpoint(typeof(IV5MonitorService), binding, address);
                ctrlServiceHost.AddServiceEndpoint(typeof(IV5StatsService), binding, address2, new Uri(address));

                var myTcpTransportBindingElement = new System.ServiceModel.Channels.TcpTransportBindingElement();

                var customBinding = new System.ServiceModel.Channels.CustomBinding(myTcpTransportBindingElement)
                {
                    ReceiveTimeout = TimeSpan.MaxValue,
                    SendTimeout = TimeSpan.MaxValue,
                };

                // The metadata behavior is added only if none exists, since adding a second one of
                // the same type to the behaviors collection fails.
                var smb = ctrlServiceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceMetadataBehavior>();
                if (smb == null)
                {
                    smb = new System.ServiceModel.Description.ServiceMetadataBehavior();
                    ctrlServiceHost.Description.Behaviors.Add(smb);
                }
                // The metadata exchange endpoint sits under "/MEX" on the same binding and listen
                // address as the service endpoints.
                ctrlServiceHost.AddServiceEndpoint(
                    typeof(System.ServiceModel.Description.IMetadataExchange),
                    binding,
                    address + "/MEX", new Uri(address));

                // Open is the step that binds the port; any failure up to here is caught below and
                // turns into false.
                ctrlServiceHost.Open();
                Log.Info("V5 Monitor WCF service successfully started " + address);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Failed to initialise V5 Monitor WCF service. " + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Returns true also when no host was running, so it can be called more than once.
        /// </summary>
        internal  bool Stop()
        {
            try
            {
                if (ctrlServiceHost != null)
                {
                    ctrlServiceHost.Close();
                    ctrlServiceHost = null;
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Failed to stop V5 Monitor WCF service. " + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the map keeping only channels still in the Opened state, which drops closed or
        /// faulted clients. Callers must hold the type lock, because the field is replaced, not
        /// edited.
        /// </summary>
        private void DeleteOfflineSubscribers()
        {
            subscribers = subscribers.Where(s => ((ICommunicationObject)s.Key).State == CommunicationState.Opened).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>
        /// Delivery rule: an admin subscriber gets every message; any other subscriber gets it only
        /// when the message user is theirs or "SYSTEM" and the message computer is this machine.
        /// Example: a non-admin subscribed as "u1" gets a "SYSTEM" message from this machine, but
        /// not a "u1" message whose Computer names another machine.
        /// </summary>
        internal void AddMessage(Notification message)
        {
            lock (typeof(V5MonitorWCFService))
            {
                DeleteOfflineSubscribers();

                foreach (KeyValuePair<IMessageCallback, UserInfo> subscriber in subscribers)
                {
                    IMessageCallback callback = subscriber.Key;
                    UserInfo user = subscriber.Value;

                    // The state is checked again because a channel can close between the pruning
                    // above and this call.
                    if (((ICommunicationObject)subscriber.Key).State == CommunicationState.Opened)
                    {
                        if (user.IsAdmin
                            || ((message.User == user.User || message.User == "SYSTEM") && message.Computer == Environment.MachineName))
                        {
                            callback.OnMessageAdded(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each subscriber gets the status computed for its own user, so two subscribers can see
        /// different levels from the same call.
        /// </summary>
        internal void SendStatusChanged()
        {
            lock (typeof(V5MonitorWCFService))
            {
                DeleteOfflineSubscribers();

                foreach (KeyValuePair<IMessageCallback, UserInfo> subscriber in subscribers)
                {
                    IMessageCallback callback = subscriber.Key;
                    UserInfo user = subscriber.Value;

                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        SeverityLevel level;
                        ImportantNotification[] messages;

                        _statusMngr.GetStatus(user.User, out level, out messages);

                        callback.OnV5StatusChanged(level, messages);
                    }
                }
            }
        }

        /// <summary>
        /// Sent to every open subscriber whatever its user or admin flag.
        /// </summary>
        internal void SendDocServiceFailNotification(string docServiceUrl)
        {
            lock (typeof(V5MonitorWCFService))
            {
                DeleteOfflineSubscribers();

                foreach (KeyValuePair<IMessageCallback, UserInfo> subscriber in subscribers)
                {
                    IMessageCallback callback = subscriber.Key;
                    UserInfo user = subscriber.Value;

                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        callback.SendDocServiceFailNotification(docServiceUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Like SendDocServiceFailNotification, this asks every open subscriber to validate the
        /// licence, with no per-user filter.
        /// </summary>
        internal void SendValidateLicence()
        {
            lock (typeof(V5MonitorWCFService))
            {
                DeleteOfflineSubscribers();

                foreach (KeyValuePair<IMessageCallback, UserInfo> subscriber in subscribers)
                {
                    IMessageCallback callback = subscriber.Key;
                    UserInfo user = subscriber.Value;

                    if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                    {
                        callback.OnValidateLicence();
                    }
                }
            }
        }

        /// <summary>
        /// Consent is not stored here; the handlers of NotificationSettingsSet store it, and the
        /// result is true whether or not any handler exists.
        /// </summary>
        public bool SaveNotificationConsentSettings(bool canSend)
        {
            if (NotificationSettingsSet != null)
            {
                NotificationSettingsSet(canSend);
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the URL and its host pass URLValidator, the port is 80 or 443,
        /// DNS resolves the host and a TCP connect to the first resolved address succeeds. Any
        /// exception along the way gives false.
        /// </summary>
        internal bool IsDocServiceConnected(string docServiceUrl)
        {
            try
            {
                bool result = true;
                if (URLValidator.ValidateURL(docServiceUrl))
                {
                    if (URLValidator.ValidateHost(docServiceUrl))
                    {
                        var uri = new Uri(docServiceUrl);

                        string host = uri.Host;
                        int port = uri.Port;

                        if (port == 80 || port == 443)
                        {
                            // Only the first resolved address is tried; a host whose first address
                            // is unreachable counts as down even if others would answer.
                            IPAddress[] IPs = Dns.GetHostAddresses(host);

                            Socket S = new Socket(IPs[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            S.Connect(IPs[0], port);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The doc service is checked twice: its reachability is tested before sending, and
        /// StatisticsManager.ConnectedToDocService is read after sending. Either failure raises
        /// OnDocServiceFail with the "statsLicUrl" address and stops.
        /// </summary>
        internal void SendUsageStats(StatisticsManager statisticsManager, CancellationToken cancellationToken)
        {
            var docServiceUrl = System.Configuration.ConfigurationManager.AppSettings["statsLicUrl"];
            var connected = IsDocServiceConnected(docServiceUrl);
            if (!connected)
            {
                Log.Info("Doc Service failure while attempting Usage Statistics send.");
                OnDocServiceFail(docServiceUrl);
                return;
            }
            Log.Info("Attempting SendUsageStatistics");
            // The false argument and the token go straight to StatisticsManager; cancellation is
            // handled inside it, not here.
            statisticsManager.SendUsageStatistics(false, cancellationToken);
            connected = statisticsManager.ConnectedToDocService;
            if (!connected)
            {
                Log.Info("Doc Service failure while attempting Usage Statistics send.");
                OnDocServiceFail(docServiceUrl);
                return;
            }
        }

        /// <summary>
        /// Save settings on the V5 Monitor.
        /// </summary>
        public bool SaveSettings(V5MonitorConfiguration settings)
        {
            // Always true, even with no SettingsSet handler, so a true result does not mean
            // anything was saved.
            if (SettingsSet != null)
            {
                SettingsSet(settings);
            }
            return true;
        }

        /// <summary>
        /// Load settings on the V5 Monitor.
        /// </summary>
        public V5MonitorConfiguration LoadSettings()
        {
            // Installation id and email consent come from storage on every call, so a client gets
            // their current values even if the configuration object is stale.
            var installationId = _storage.GetInstallationId();
            var emailNotificationConsent = _storage.GetEmailNotificationConsent();

            _settings.NotificationConsent = emailNotificationConsent;
            _settings.InstallationId = installationId;

            // The shared _settings instance is changed in place and returned itself, so the two
            // overlaid values stay on it after this call.
            return _settings;
        }

        /// <summary>
        /// Subscribe to notifications from the V5 Monitor.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Subscribe(string user, bool isAdmin)
        {
            try
            {
                lock (typeof(V5MonitorWCFService))
                {
                    // The callback comes from the current WCF operation, so this works only when
                    // called through a duplex channel; if OperationContext.Current is missing the
                    // exception is caught and false is returned.
                    var callback = OperationContext.Current.GetCallbackChannel<IMessageCallback>();
                    var info = new UserInfo(user, isAdmin);

                    // A repeat subscribe from the same channel keeps the first UserInfo, so a
                    // changed user or admin flag is not applied until the client unsubscribes.
                    if (!subscribers.ContainsKey(callback))
                    {
                        subscribers.Add(callback, info);
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to subscribe V5 Monitor client to notification list. " + e.Message, e);
                return false;
            }
        }
        
        /// <summary>
        /// Unsubscribe from notifications from the V5 Monitor.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Unsubscribe()
        {
            try
            {
                lock (typeof(V5MonitorWCFService))
                {
                    // Removal by key handles hosts where the channel object is the same on every
                    // call; the session filter below handles the rest.
                    var callback = OperationContext.Current.GetCallbackChannel<IMessageCallback>();

                    if (subscribers.ContainsKey(callback))
                    {
                        subscribers.Remove(callback);
                    }
                    // Under Mono each call has a new callback channel, which is no key: drop this session's.
                    subscribers = subscribers.Where(s => ((IContextChannel)s.Key).SessionId != OperationContext.Current.SessionId).ToDictionary(s => s.Key, s => s.Value);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool isAlive()
        {
            return true;
        }

        /// <summary>
        /// Tests APICalls endpoint Url for both notifications and stats.
        /// </summary> 
        /// <returns>The urls that cannot be connected to.</returns>   
        public List<Uri> TestAPIConnectivity()
        {
            // uriList holds addresses that passed both validators and still need a connection
            // test; invalidUrls collects every address that failed a check and becomes the result.
            var uriList = new List<Uri>();
            var invalidUrls = new List<Uri>();

            var docServiceUrl = System.Configuration.ConfigurationManager.AppSettings["statsAPIUrl"];

            // An address that fails ValidateURL is skipped completely and appears in neither list,
            // so a missing or malformed setting is not reported as unreachable.
            if (URLValidator.ValidateURL(docServiceUrl))
            {
                if (URLValidator.ValidateHost(docServiceUrl))
                {
                    uriList.Add(new Uri(docServiceUrl));
                }
                else
                {
                    invalidUrls.Add(new Uri(docServiceUrl));
                }
            }

            var apiAlertsUrl = System.Configuration.ConfigurationManager.AppSettings["alertsAPIUrl"];
            if (URLValidator.ValidateURL(apiAlertsUrl))
            {
                if (URLValidator.ValidateHost(apiAlertsUrl))
                {
                    uriList.Add(new Uri(apiAlertsUrl));
                }
                else
                {
                    invalidUrls.Add(new Uri(apiAlertsUrl));
                }
            }

            var statsUrl = System.Configuration.ConfigurationManager.AppSettings["statsLicUrl"];
            if (URLValidator.ValidateURL(statsUrl))
            {
                if (URLValidator.ValidateHost(statsUrl))
                {
                    uriList.Add(new Uri(statsUrl));
                }
                else
                {
                    invalidUrls.Add(new Uri(statsUrl));
                }
            }

            var limitedStatsUrl = System.Configuration.ConfigurationManager.AppSettings["limitedChecklicUrl"];
            if (URLValidator.ValidateURL(limitedStatsUrl))
            {
                if (URLValidator.ValidateHost(limitedStatsUrl))
                {
                    uriList.Add(new Uri(limitedStatsUrl));
                }
                else
                {
                    invalidUrls.Add(new Uri(limitedStatsUrl));
                }
            }

            foreach (var uri in uriList)
            {
                try
                {
                    var host = uri.Host;
                    int port = uri.Port;

                    if (port == 443)
                    {
                        IPAddress[] IPs = Dns.GetHostAddresses(host);

                        Socket S = new Socket(IPs[0].AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                        S.Connect(IPs[0], port);
                    }
                    else
                    {
                        invalidUrls.Add(uri);
                    }
                }
                catch (Exception)
                {
                    invalidUrls.Add(uri);
                }
            }
            if (invalidUrls.Count > 0)
            {
                Log.Error("Connection cannot be established with stats/notification urls.");
            }

            // An empty list means every address that passed validation was reached on 443;
            // addresses skipped by ValidateURL are not part of it.
            return invalidUrls;
        }

        /// <summary>
        /// The out values default to HEALTHY and null, so callers get defined values even when
        /// false is returned because there is no status manager.
        /// </summary>
        public bool GetStatus(string user, out SeverityLevel level, out ImportantNotification[] messages)
        {
            level = SeverityLevel.HEALTHY;
            messages = null;

            if (_statusMngr != null)
            {
                _statusMngr.GetStatus(user, out level, out messages);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True means the restart was started on a worker thread, not that it succeeded; the
        /// outcome is only logged, and for the data update service also sent as a notification.
        /// </summary>
        public bool RestartService(string name)
        {
            try
            {
                // Only the suite's own services: this monitor (the tray's restart) and the Data Update service.
                if (!new[] { "V5MonitorService", V5MonitorService.DUS_SERVICE_NAME }.Contains(name) || !DoesServiceExists(name))
                {
                    Log.ErrorFormat("The service {0} is not one of the suite's or doesn't exist.", name);
                    return false;
                }
                // Thread resolves this call to RestartService(object) as a
                // ParameterizedThreadStart, so the WCF call returns before the restart waits,
                // which matters when this monitor restarts itself.
                Thread restartThread = new Thread(RestartService);
                restartThread.Start(name);

                return true;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to restart service {0}. {1}", name, e.Message), e);
                return false;
            }
        }

        /// <summary>
        /// Tries three sources in order: the in-memory LicenceNumber, the licence from
        /// DataUpdateProxy, then the Licence of the first stored notification for the current user
        /// and machine. An empty string means all three gave nothing.
        /// </summary>
        internal string GetLicenceNumberForV5Updates()
        {
            string licenceNo = string.Empty;
            licenceNo = GetLicenceNumber();
            if (string.IsNullOrEmpty(licenceNo))
            {
                licenceNo = GetLicenceNumberFromNotificationDB();
            }
            return licenceNo;
        }

        /// <summary>
        /// A non-empty LicenceNumber short-circuits the proxy call, and the proxy result is not
        /// saved back here, so each call with an empty property asks the proxy again.
        /// </summary>
        private string GetLicenceNumber()
        {
            string licenceNo = string.Empty;
            if (!string.IsNullOrEmpty(this.LicenceNumber))
            {
                return this.LicenceNumber;
            }
            var proxy = new DataUpdateProxy();
            UserLicence usr = proxy.GetLicence();
            if (usr != null)
            {
                licenceNo = usr.LicenceNo.ToString();
            }
            return licenceNo;
        }

        private string GetLicenceNumberFromNotificationDB()
        {
            string licenceNo = string.Empty;
            // Hidden notifications are excluded; only the first loaded notification is read, and
            // its Licence may itself be empty.
            var licenceNotification = _storage.LoadFromDB(Utility.GetUsername(), Environment.MachineName, false);
            if (licenceNotification.Count > 0)
            {
                licenceNo = licenceNotification.ToList().First().Licence;
            }
            return licenceNo;

        }

        /// <summary>
        /// Processing order: test-alert send, data update suppression, licence fill, filtering,
        /// storage, broadcast, relay event, status processing and email alert. False is returned
        /// when the test alert fails or any step throws; in every other case the result is true.
        /// </summary>
        public bool SendNotification(Notification message)
        {
            try
            {
                // When the test alert cannot be sent, the notification is not stored, broadcast or
                // relayed at all.
                if (message.MessageId == NotificationSvcConnectionSucceedMessageId)
                {
                    var NotificationSvcConnectionSucceed = _alertMgr.SendTestAPIAlert(message);
                    if (!NotificationSvcConnectionSucceed)
                        return false;
                }
                // The check comes before the flag is set, so the uninstall notification itself
                // still passes through, and only later data update service notifications are
                // dropped with a true result.
                if (_duUninstalled && message.Sender == NotificationSource.DATA_UPDATE_SERVICE)
                {
                    return true;
                }
                if (message.MessageId == DuUninstalled)
                {
                    _duUninstalled = true;
                }
                // Set the notification licence
                if (string.IsNullOrEmpty(message.Licence))
                {
                    // Uses only the property or DataUpdateProxy path, not the stored-notification
                    // fallback of GetLicenceNumberForV5Updates, so Licence can stay empty.
                    message.Licence = GetLicenceNumber();
                }
                // Filtering runs before storage and broadcast, so both act on the message as the
                // status manager left it.
                _statusMngr.FilterNotification(message);
                _storage.AddNotification(message);
                // Hidden notifications are stored but never pushed to clients; they can still be
                // read through GetNotifications with includeHidden set.
                if (!message.Hidden)
                {
                    AddMessage(message);
                }
                if (OnRelayNotification != null)
                {
                    OnRelayNotification(message);
                }
                // Status processing and the email step are skipped together when
                // IsLicenceFromSystemHidden is true, but storage, broadcast and relay have already
                // happened.
                if (!message.IsLicenceFromSystemHidden())
                {
                    _statusMngr.ProcessNotification(message);
                    if(!message.Hidden && message.MessageId != NotificationSvcConnectionFailedMessageId)
                    {
                        /* Send an email if the consent is set to Yes and the notification is part of the standard alerts */
                        var sendEmailAlert = _storage.GetEmailNotificationConsent();
                        // Consent is a nullable bool; null, meaning never answered, is treated
                        // like no.
                        if (sendEmailAlert != null && sendEmailAlert == true)
                        {
                            bool result = true;
                            // Earlier unsent alerts are replayed before this one, so alerts go out
                            // in order; if the replay fails, this message is not sent now but
                            // recorded for a later replay.
                            lock (ThisLock)
                            {
                                /* Send the Stored notifications if there any unsent alerts */
                                if (_alertMgr.AnyUnSentNotifications)
                                {
                                    result = _alertMgr.ProcessUnSentNotification();
                                }
                                if (result)
                                {
                                    // The flag is cleared only after a successful replay or when
                                    // nothing was pending; it lives on the alert manager, not in
                                    // storage.
                                    _alertMgr.AnyUnSentNotifications = false;
                                    /* Send the Notification that was just pulled off the pipe 
                                     AlertTestApi is alerted in SendTestAPIAlert, If it is sent again will cause a duplicalte alert*/

                                    if (message.MessageId != NotificationSvcConnectionSucceedMessageId)
                                    {
                                        _alertMgr.ProcessNotification(message);
                                    }
                                }
                                else
                                {
                                    /* If the notifications were not processed because of the user not being active or internet not being available, 
                                       Store them within the database corrensponding to its sequence ID. When all the standard notifications are triggered process the unsent notifications */
                                    _storage.SetParameter(message.ID);
                                    // The next consented notification that reaches this block will
                                    // try ProcessUnSentNotification first.
                                    _alertMgr.AnyUnSentNotifications = true;
                                }
                            }
                        }
                    }
                }

                // True also covers messages that were suppressed or stored without an email, so it
                // means "accepted", not "alerted".
                return true;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to send notification. {0}", e.Message), e);
                return false;
            }
        }

        /// <summary>
        /// Relayed messages are only stored and broadcast: no filtering, status processing, email
        /// or OnRelayNotification, so a relayed message is not relayed again from here.
        /// </summary>
        public bool AddRelayNotification(Notification message)
        {
            try
            {
                message.Relayed = true;

                // This null check comes after Relayed is set, so the message is marked even when
                // it is then rejected.
                if (_storage == null)
                {
                    Log.Error("Failed to add relay message. The Notification storage is not initialised.");
                    return false;
                }
                _storage.AddNotification(message);
                if (!message.Hidden)
                {
                    AddMessage(message);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to add a relay message. {0}", e.Message), e);
                return false;
            }
        }

        public List<Notification> GetNotifications(string user, string machine, bool includeHidden)
        {
            try
            {
                var notifications = _storage.LoadFromDB(user, machine, includeHidden);
                Log.InfoFormat("{0} notifications loaded from database", notifications.Count);
                return notifications.ToList();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to load relay messages. {0}", e.Message), e);
                // Failure returns null rather than an empty list, so callers must tell "no
                // notifications" apart from "load failed".
                return null;
            }
        }

        /// <summary>
        /// Returns the list of Licensed procedures.
        /// Input - None
        /// Output - List of Tuples (procId, licence.startdate, licence.enddate).
        /// </summary>
        public List<Tuple<string, DateTime?,DateTime?>> GetLicensedProcedures()
        {
            // A null LicensedProcedures gives an empty list; only procedures with Licensed true
            // and procFlags above zero are returned, as (Id, startDate, expiryDate).
            return (ProcedureManager.LicensedProcedures ?? Enumerable.Empty<Procedure>()).Where(l => l.Licensed == true && l.procFlags > 0).ToList().Select(l => new { Id = l.Id, startDate =  l.startDate, expiryDate = l.expiryDate}).AsEnumerable().Select(t => new Tuple<string, DateTime?, DateTime?>(t.Id, t.startDate,t.expiryDate)).ToList();
        }
        
        /// <summary>
        /// Stores a statistic with no details; AddStatsWithDetails is the variant that takes JSON.
        /// </summary>
        public bool AddStats(int licenceNo, string key)
        {
            Log.DebugFormat("AddStats: {0}, {1}", licenceNo, key);

            try
            {
                if (_usageStatisticsStorage == null)
                {
                    Log.Error("Failed to add UsageStatistics. The UsageStatistics storage is not initialised.");
                    return false;
                }
                _usageStatisticsStorage.AddUsageStatistics(licenceNo, key, null);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to add a relay message. {0}", e.Message), e);
                return false;
            }
        }

        /// <summary>
        /// The number is kept only in memory, while the code is encrypted for the local machine and
        /// persisted as "LicenceCode". The procedure download and update check then run inside this
        /// call, so the client waits for both, and the result is always true.
        /// </summary>
        public bool SendLicenceCode(int licence, string licenceCode)
        {
            Log.DebugFormat(string.Format("V5MonitorWCFService:SendLicenceCode:licence - {0}", licence));
            this.LicenceNumber = licence.ToString();
            this.LicenceCode = Encryption.Encrypt(licenceCode, Encryption.DataProtectionScope.LocalMachine);
            _storage.SetParameter("LicenceCode", LicenceCode);
            // ConnectToDocService in this path reloads the code from storage and decrypts it,
            // replacing the encrypted value just set on LicenceCode.
            DownloadAndInstallLicensedProcedure();
            DownloadAndInstallV5Updates();
            return true;
        }
        
        /// <summary>
        /// Same as AddStats but the JSON is checked first and stored with the statistic.
        /// </summary>
        public bool AddStatsWithDetails(int licenceNo, string key, string json)
        {
            Log.DebugFormat("AddStatsWithDetails: {0}, {1}, {2}", licenceNo, key, json);

            try
            {
                if (_usageStatisticsStorage == null)
                {
                    Log.Error("Failed to add UsageStatistics. The UsageStatistics storage is not initialised.");
                    return false;
                }
                if (!ValidateJson(json))
                {
                    Log.Error("Invalid JSON format.");
                    return false;
                }
                _usageStatisticsStorage.AddUsageStatistics(licenceNo, key, json);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to add a relay message. {0}", e.Message), e);
                return false;
            }
        }

        /// <summary>
        /// Accepts only a JSON object with at least one property. Example: "{\"a\":1}" passes, "{}"
        /// fails because First is null, and "[1]" makes JObject.Parse throw, which is logged and
        /// gives false.
        /// </summary>
        private bool ValidateJson(string json)
        {
            try
            {
                var jsonObj = JObject.Parse(json);
                if (jsonObj != null && jsonObj.First != null)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Invalid JSON", e);
            }
            return false;
        }

        /// <summary>
        /// Builds a notification for this process's user and machine and sends it through the full
        /// SendNotification path, so it is stored, broadcast and may be emailed like a client
        /// notification.
        /// </summary>
        private void Send(int messageid, object[] parameters, NotificationType type, NotificationSource sender, string database)
        {
            var msg = new Notification();
            msg.Type = type;
            msg.Sender = sender;
            msg.Parameters = parameters;
            msg.User = Environment.UserName;
            msg.Computer = Environment.MachineName;
            msg.MessageId = messageid;
            msg.Database = database;
            // The version is taken from V5Settings.V5Version, or from DUVersion when that is
            // empty, unless the notification already has one.
            if (string.IsNullOrEmpty(msg.Version))
            {
                msg.Version = string.IsNullOrEmpty(V5Settings.V5Version) ? V5Settings.DUVersion : V5Settings.V5Version;
            }
            SendNotification(msg);
        }

        /// <summary>
        /// Exact, case-sensitive match on ServiceName over all installed services.
        /// </summary>
        private bool DoesServiceExists(string name)
        {
            return ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name) != null;
        }

        /// <summary>
        /// Runs only when CheckForV5Updates is enabled in settings and a licence number is found.
        /// Updates are downloaded by CheckForV5Updates and installed only when
        /// Utility.CheckForV5Processes reports no client running; otherwise the client is told they
        /// could not be installed.
        /// </summary>
        public void DownloadAndInstallV5Updates()
        {
            Log.Info("V5MonitorWCFService::DownloadAndInstallV5Updates started.");
            var checkForV5UpdatesEnbaled = _settings.CheckForV5Updates;
            Log.InfoFormat("V5 Updates check {0}.", checkForV5UpdatesEnbaled? "enabled":"disabled");
            if (checkForV5UpdatesEnbaled)
            {
                var licenceNo = GetLicenceNumberForV5Updates();
                if (string.IsNullOrEmpty(licenceNo))
                {
                    Log.Error("No licence number");
                }
                else
                {
                    Log.Info("Attempting to check for V5 Updates");
                    var v5Updates = CheckForV5Updates(licenceNo);
                    if(v5Updates != null && v5Updates.Any())
                    {
                        bool v5ClientRunnning = Utility.CheckForV5Processes();
                        if(v5ClientRunnning)
                        {
                            Log.Info("V5 Client is running so V5 Updates cannot be installed.");
                            // The licence number is parsed to int here, so it must be numeric.
                            Client.Send(61143, null, NotificationType.Info, NotificationSource.HTML_UPDATE, string.Empty, Int32.Parse(licenceNo));
                        }
                        else
                        {
                            Log.Info("Install any updates");
                            InstallV5Updates(licenceNo, v5Updates);
                        }
                    }
                }
            }
            Log.Info("V5MonitorWCFService::DownloadAndInstallV5Updates completed.");
        }

        /// <summary>
        /// The address comes from the "EVVOTIADocService" app setting or the constant.
        /// ConnectToDocService must succeed first, since it loads LicenceNumber and LicenceCode
        /// that the download uses.
        /// </summary>
        public void DownloadAndInstallLicensedProcedure()
        {
            Log.Info("V5MonitorWCFService::DownloadAndInstallLicensedProcedure started.");
            var docServiceUrl = String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EVVOTIADocService"]) ? EVVOTIADocService : System.Configuration.ConfigurationManager.AppSettings["EVVOTIADocService"];
            if (ConnectToDocService(docServiceUrl))
            {
                var licensedProcedureManager = new LicensedProcedureManager();
                // The manager reports doc service trouble through ConnectedToDocService instead of
                // throwing, so the flag is read right after the call.
                licensedProcedureManager.DownloadAndInstallLicensedProcedure(this.LicenceNumber, this.LicenceCode);
                if(!licensedProcedureManager.ConnectedToDocService)
                {
                    Log.Info("Doc Service failure while attempting download and install Licensed Procedures.");
                    OnDocServiceFail(docServiceUrl);
                }
            }
            Log.Info("V5MonitorWCFService::DownloadAndInstallLicensedProcedure completed.");
        }

        /// <summary>
        /// Checks each licensed procedure that has an expiry date and an INI entry and sends a
        /// reminder on set days before expiry. Nothing records that a reminder was sent, so every
        /// call on a matching day sends it again.
        /// </summary>
        internal void SendLicensedProcedureExpiryNotifications()
        {
            if(!(string.IsNullOrEmpty(this.LicenceNumber)) && !String.IsNullOrEmpty(this.LicenceCode))
            {
                var licensedProcedureManager = new LicensedProcedureManager();
                var licensedProcedures = licensedProcedureManager.Procedures;
                if(licensedProcedures != null && licensedProcedures.Count() > 0)
                {
                    foreach(var proc in licensedProcedures)
                    {
                        if(proc.Licensed)
                        {
                            if (proc.expiryDate != null && !String.IsNullOrEmpty(proc.evvotiaINIEntry))
                            {
                                // Days counts whole days from today's date to the expiry; for
                                // example an expiry five days ahead gives 5, and past expiries
                                // give negative values, which send nothing.
                                int daysToExpiry = (int)(proc.expiryDate.Value - DateTime.Now.Date).Days;
                                // Day 0 sends one message with only the title, while days 30, 15
                                // and 5 down to 1 send another with the title and the count; any
                                // other count sends nothing.
                                if (daysToExpiry == 0)
                                {
                                    /* Project is about to expire */
                                    Send(61139, new object[] { proc.Title }, NotificationType.INFO, NotificationSource.EVVOTIA_LICENSE, string.Empty);
                                }
                                else if (daysToExpiry == 30 || daysToExpiry == 15 || daysToExpiry == 5 || daysToExpiry == 4 || daysToExpiry == 3 || daysToExpiry == 2 || daysToExpiry == 1)
                                {
                                    /* Project is expiing in {0} days */
                                    Send(61138, new object[] { proc.Title, daysToExpiry }, NotificationType.INFO, NotificationSource.EVVOTIA_LICENSE, string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Log.Error("V5MonitorWCFService::SendLicensedProcedureExpiryNotifications:No Licence number or Licence code");
            }
        }

        /// <summary>
        /// Downloads updates when any are listed and clears earlier downloads when none are. The
        /// list is returned whatever the download result, which is only logged, so callers go by
        /// the list alone.
        /// </summary>
        public IList<V5UpdateInfo> CheckForV5Updates(string licenceNumber)
        {
            Log.Info("V5MonitorWCFService::CheckForV5Updates started.");
            var processCompleted = false;
            var v5UpdateMgr = new V5UpdateManager();
            var v5Updates = v5UpdateMgr.GetV5Updates(licenceNumber);
            if (v5Updates != null && v5Updates.Any())
            {
                processCompleted = v5UpdateMgr.DownloadV5Updates(licenceNumber, v5Updates);
            }
            else
            {
                v5UpdateMgr.ClearDownloads();
            }
            // Checked after both branches, so a doc service failure during either the listing or
            // the download raises OnDocServiceFail.
            if (!v5UpdateMgr.ConnectedToDocService)
            {
                Log.Info("Doc Service failure while checking for V5 Updates.");
                var docServiceUrl = String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["EVVOTIADocService"]) ? EVVOTIADocService : System.Configuration.ConfigurationManager.AppSettings["EVVOTIADocService"];
                OnDocServiceFail(docServiceUrl);
            }

            Log.InfoFormat("CheckForV5Updates completed. Updates Available {0}", processCompleted);
            return v5Updates;
        }

        /// <summary>
        /// Works through the patches named in the "V5Updates" parameter in two passes. The first
        /// pass reports patches now seen as installed; the second reports patches the newest update
        /// log marks as failed. A patch leaves the parameter only when its notification is sent, so
        /// unsent or undecided patches are retried on the next call.
        /// </summary>
        public void SendInstalledV5UpdatesNotifications()
        {
            var v5UpdatesInstalled = _storage.GetParameter("V5Updates", false);
            // installedPatches is iterated while patches is edited, because a list cannot be
            // changed during its own foreach.
            List<string> installedPatches = string.IsNullOrEmpty(v5UpdatesInstalled) ? null : v5UpdatesInstalled.Split(',').ToList();
            List<string> patches = string.IsNullOrEmpty(v5UpdatesInstalled) ? null : new List<string>(installedPatches);
            if (installedPatches != null && installedPatches.Any())
            {
                var installedUpdates = UsageStatsManager.GetV5Updates();
                if(installedUpdates != null && installedUpdates.Any())
                {
                    foreach (var patch in installedPatches)
                    {
                        if (!string.IsNullOrEmpty(patch.Trim()))
                        {
                            // Names are compared after trimming, so "A, B" still matches an
                            // installed update named "B".
                            var patchInstalled = installedUpdates.Where(x => x.Name.Trim() == patch.Trim()).Any();
                            if (patchInstalled)
                            {
                                Log.InfoFormat("Patch {0} installation succeeded.", patch);
                                var msgSent = Client.Send(61142, new object[] { patch }, NotificationType.Info, NotificationSource.HTML_UPDATE, "", 0);
                                // Removed only when Client.Send reports success, so a failed send
                                // leaves the patch to be reported next time.
                                if (msgSent)
                                {
                                    patches.Remove(patch);
                                }
                            }
                        }
                    }
                    // Example: parameter "A,B" with A installed and its message sent leaves "B";
                    // if both are sent the parameter becomes empty.
                    if (patches != null && patches.Any())
                    {
                        v5UpdatesInstalled = string.Join(",", patches.Select(x => x));
                        _storage.SetParameter("V5Updates", v5UpdatesInstalled);
                    }
                    else
                    {
                        _storage.SetParameter("V5Updates", string.Empty);
                    }
                }
            }
            // Re-read so the failure pass sees what the success pass left.
            v5UpdatesInstalled = _storage.GetParameter("V5Updates", false);
            List<string> patchesNotInstalled = string.IsNullOrEmpty(v5UpdatesInstalled) ? null : v5UpdatesInstalled.Split(',').ToList();
            List<string> patchesUpdated = string.IsNullOrEmpty(v5UpdatesInstalled) ? null : new List<string>(patchesNotInstalled);
            if (patchesNotInstalled != null && patchesNotInstalled.Any())
            {
                string logsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EVVOTIA", "LOGS");
                DirectoryInfo dirInfo = new DirectoryInfo(logsDir);
                if (dirInfo.Exists)
                {
                    // Only files whose full path contains "V5Updates" are considered, newest by
                    // last write time first, and only that one file is searched.
                    var orderedLogFiles = dirInfo.GetFiles().OrderByDescending(f => f.LastWriteTime).Where(x => x.FullName.Contains("V5Updates"));
                    var latestLogFile = (orderedLogFiles.Count() > 0 ? orderedLogFiles.First() : null);
                    if (latestLogFile != null)
                    {
                        foreach (var patch in patchesNotInstalled)
                        {
                            var patchFailureStatusFromLog = PatchFailureStatusFromLog(latestLogFile.FullName, patch);
                            // Only a true result counts as failure; null, from an unreadable file
                            // or no failure found, leaves the patch pending.
                            if (patchFailureStatusFromLog != null && (bool)patchFailureStatusFromLog)
                            {
                                Log.InfoFormat("Patch {0} installation failed.", patch);
                                var msgSent = Client.Send(61146, new object[] { patch, logsDir }, NotificationType.Warning, NotificationSource.HTML_UPDATE, "", 0);
                                if (msgSent)
                                {
                                    patchesUpdated.Remove(patch);
                                }
                            }
                        }
                        if (patchesUpdated != null && patchesUpdated.Any())
                        {
                            v5UpdatesInstalled = string.Join(",", patchesUpdated.Select(x => x));
                            _storage.SetParameter("V5Updates", v5UpdatesInstalled);
                        }
                        else
                        {
                            _storage.SetParameter("V5Updates", string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when some line has the patch's status text but no line shows status 0;
        /// otherwise null, also when the file cannot be read. It never returns false. Example: a
        /// line ending "status: 5" and none ending "status: 0" gives true.
        /// </summary>
        private bool? PatchFailureStatusFromLog(string latestLogFile, string patchName)
        {
            bool? status = null;
            string line;
            // The patch name is placed straight into both patterns, which are then compiled as
            // regular expressions.
            string patchNameFormat = "Update Name: " + patchName + ". Installation success or error status:";
            string result = "Update Name: " + patchName + ". Installation success or error status: 0";
            bool patchStatusFound = false, success = false;

            try
            {
                var patchNameRegEx = new Regex(patchNameFormat);
                var resultRegEx = new Regex(result);

                StreamReader file = new StreamReader(File.OpenRead(latestLogFile));
                // All lines are read, so a success line anywhere in the file, before or after a
                // failure line, makes the result null.
                while ((line = file.ReadLine()) != null)
                {
                    var match = patchNameRegEx.Match(line);
                    if (match.Success)
                    {
                        patchStatusFound = true;
                    }
                    match = resultRegEx.Match(line);
                    if (match.Success)
                    {
                        success = true;
                    }
                }
                file.Close();
            }
            catch (IOException)
            {
                Log.InfoFormat("V5 Updates log file - {0} is in use.", latestLogFile);
                return null;
            }

            if (patchStatusFound && !success)
            {
                status = true;
            }

            return status;
        }

        /// <summary>
        /// Installs the downloaded updates, then records the names of those reported installed in
        /// the "V5Updates" parameter and sends a usage statistic listing them. Nothing is recorded
        /// unless the status says installed and lists patches.
        /// </summary>
        public void InstallV5Updates(string licenceNumber, IList<V5UpdateInfo> v5Updates)
        {
            var v5UpdateMgr = new V5UpdateManager();
            var v5UpdateStatus = v5UpdateMgr.InstallV5Updates(v5Updates);
            if (v5UpdateStatus != null && v5UpdateStatus.installed && v5UpdateStatus.patches != null && v5UpdateStatus.patches.Any())
            {
                var installedPatches = new List<PatchInfo>();
                foreach (var patch in v5UpdateStatus.patches)
                {
                    // The status lists file names; each is mapped back to its update by FileName,
                    // and names with no match are left out.
                    var update = v5Updates.FirstOrDefault(v => v.FileName == patch);
                    if (update != null)
                    {
                        installedPatches.Add(new PatchInfo { Name = update.Name, InstallDate = v5UpdateStatus.installedOn, Code = update.V5UpdateRefId.ToString() });
                    }
                }
                // Overwrites the parameter with this install's names, which
                // SendInstalledV5UpdatesNotifications later reports and removes.
                var v5UpdatesInstalled = string.Join(",", installedPatches.Select(x => x.Name));
                _storage.SetParameter("V5Updates", v5UpdatesInstalled);

                // The statistic carries each patch's name, install date and update reference id,
                // with the licence number parsed to int.
                var info = UsageStatsManager.Collect(new EVVOTIASettingsProvider(), "EVVOTIA V5 Upgrade", installedPatches);
                info.LicenceNumber = int.Parse(licenceNumber);
                UsageStatsManager.SendStatistic(info);
            }
        }

        /// <summary>
        /// Refreshes LicenceNumber and LicenceCode from their sources, decrypts the code and checks
        /// its licence suffix, then tests that the doc service is reachable. False when the code is
        /// not stored, either value is empty or the service cannot be reached.
        /// </summary>
        private bool ConnectToDocService(string docServiceUrl)
        {
            // Keeps the existing value when LicenceNumber is already set; otherwise it fetches one
            // from DataUpdateProxy.
            LicenceNumber = GetLicenceNumber();
            LicenceCode = _storage.GetParameter("LicenceCode", false);
            if (!string.IsNullOrEmpty(LicenceCode))
            {
                LicenceCode = Encryption.Decrypt(LicenceCode, Encryption.DataProtectionScope.LocalMachine);
                // The code ends with the licence number in six digits.
                if (LicenceCode.Substring(LicenceCode.Length - 6, 6) != LicenceNumber.PadLeft(6, '0'))
                {
                    // Example: for licence number "1234" the expected suffix is "001234"; a code
                    // with a different ending keeps its first 32 characters and gets "001234"
                    // appended.
                    LicenceCode = LicenceCode.Substring(0, 32) + LicenceNumber.PadLeft(6, '0');
                }
            }
            else
            {
                Log.Error("V5MonitorWCFService::ConnectToDocService:Licence code not available.");
                return false;
            }
            if (!string.IsNullOrEmpty(this.LicenceNumber) && !String.IsNullOrEmpty(this.LicenceCode))
            {
                Log.DebugFormat("V5MonitorWCFService::ConnectToDocService:licenceNumber - {0}.", this.LicenceNumber);
                Log.Debug("V5MonitorWCFService::ConnectToDocService:LicenceCode available.");

                var connected = IsDocServiceConnected(docServiceUrl);
                if (!connected)
                {
                    Log.Info("V5MonitorWCFService::ConnectToDocService:Failed to connect to Doc Service.");
                    OnDocServiceFail(docServiceUrl);
                    return false;
                }
                else
                {
                    Log.Info("V5MonitorWCFService::ConnectToDocService:Connected to Doc Service.");
                    return true;
                }
            }
            else
            {
                Log.Error("V5MonitorWCFService::ConnectToDocService:No Licence number or Licence code");
                return false;
            }
        }

        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs on a worker thread started by RestartService(string); the outcome is only logged,
        /// and for the data update service also sent as a notification.
        /// </summary>
        private void RestartService(object obj)
        {
            ServiceController serviceController;
            try
            {
                var serviceName = (string)obj;
                serviceController = ServiceController.GetServices().Where(s => s.ServiceName == serviceName).FirstOrDefault();
                if(serviceController != null)
                {
                    // Each phase makes at most five attempts and waits up to two minutes per
                    // attempt for the target status.
                    var retryCnt= 5;
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        // A running service is stopped first and then started, each phase with its
                        // own five attempts.
                        while (serviceController.Status != ServiceControllerStatus.Stopped && retryCnt > 0)
                        {
                            serviceController.Stop();
                            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
                            retryCnt --;
                        }
                        retryCnt = 5;
                        while (serviceController.Status != ServiceControllerStatus.Running && retryCnt > 0)
                        {
                            serviceController.Start();
                            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
                            retryCnt --;
                        }
                    }
                    else if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        while (serviceController.Status != ServiceControllerStatus.Running && retryCnt > 0)
                        {
                            serviceController.Start();
                            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
                            retryCnt--;
                        }
                    }
                    else if (serviceController.Status == ServiceControllerStatus.Paused)
                    {
                        while (serviceController.Status != ServiceControllerStatus.Running && retryCnt > 0)
                        {
                            serviceController.Continue();
                            serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
                            retryCnt--;
                        }
                    }
                    else
                    {
                        // Pending states such as StartPending or StopPending are left alone, with
                        // nothing logged or sent.
                        return;
                    }
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        Log.ErrorFormat("Failed to re-start {0}.", serviceName);
                        // The name is compared in upper case, so any casing of the data update
                        // service name gets the failure notification.
                        if (serviceName.ToUpper() == "EVVOTIA_DUS_SERVICE")
                        {
                            Send(22108, null, NotificationType.Error, NotificationSource.V5_SERVICE, "");
                        }
                    }
                    else
                    {
                        Log.InfoFormat("{0} Service has been successfully restarted.", serviceName);
                        if (serviceName.ToUpper() == "EVVOTIA_DUS_SERVICE")
                        {
                            Send(22107, null, NotificationType.Info, NotificationSource.V5_SERVICE, "");
                        }
                    }
                }
                else
                {
                    if (serviceName.ToUpper() == "EVVOTIA_DUS_SERVICE")
                    {
                        Log.Error("Failed to re-start Data Update Service. The Data Update Service is not installed.");
                        Send(22108, null, NotificationType.Error, NotificationSource.V5_SERVICE, "");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a status wait, ends the restart here and is
                // only logged.
                Log.Error(string.Format("Failed to re-start {0} service. {1}", obj.ToString(), e.Message), e);
            }
        }
    }
}
