using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.Helper;
using EVVOTIA.V5.V5Monitor.Shared.UI;
using log4net;
using EVVOTIA.V5.V5Monitor.UI.Properties;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Resources = EVVOTIA.V5.V5Monitor.UI.Properties.Resources;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// Tray-side client of the local V5 monitor service and receiver of its duplex callbacks. Owns
    /// the tray icon, its context menu and the notification, settings, about and important-message
    /// windows, and launches the installed product's tools.
    /// </summary>
    class V5MonitorApplicationContext : IMessageCallback
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private NotifyIcon trayIcon;
        private Dispatcher _trayIconDispatcher;
        /// <summary>
        /// The windows are held as objects, so that this type loads where WPF does not run (Mono):
        /// only the methods that show them need it.
        /// </summary>
        private object _notificationWnd, _settingsWnd, _aboutWnd, _importantWnd;
        private NotificationWindow notificationWnd { get { return (NotificationWindow)_notificationWnd; } set { _notificationWnd = value; } }
        private SettingsWindow settingsWnd { get { return (SettingsWindow)_settingsWnd; } set { _settingsWnd = value; } }
        private AboutWindow aboutWnd { get { return (AboutWindow)_aboutWnd; } set { _aboutWnd = value; } }
        private ImportantNotificationWindow importantWnd { get { return (ImportantNotificationWindow)_importantWnd; } set { _importantWnd = value; } }
        /// <summary>
        /// False where WPF does not run (Mono): the tray connects, follows the status and keeps its
        /// icon as in the program, and shows no window.
        /// </summary>
        private readonly bool _showWindows;
        private readonly string _v5Path;
        private readonly string _duPath;
        
        public ImportantNotification[] importantMessages;

        private SeverityLevel V5Level;
        /// <summary>
        /// Guards V5Level and importantMessages together, so readers always see a level and a
        /// message list that belong to the same update.
        /// </summary>
        private static readonly object lockerV4Status = new object();

        private System.Windows.Forms.Timer keepAliveTimer;
        /// <summary>
        /// The service's binding and address, set by the first StartListen. Every channel below is
        /// opened on a factory of its own made from them (009's Client.OpenChannel), and closed
        /// with it after its call: the service holds a few sessions only.
        /// </summary>
        private static NetTcpBinding _v5Binding = null;
        private static EndpointAddress _v5EndpointAddress = null;
        /// <summary>
        /// The factory of the subscribed channel, whose callbacks come to this instance.
        /// </summary>
        private static ChannelFactory<IV5MonitorService> _v5ChannelFactory = null;
        /// <summary>
        /// The long-lived, subscribed channel. Null means not connected, and KeepAlive then
        /// reconnects on its next tick.
        /// </summary>
        private static IV5MonitorService _wcfClient1 = null;
        #endregion

        public bool IsV5Installed()
        {
            return !string.IsNullOrWhiteSpace(_v5Path);
        }

        public bool IsDUInstalled()
        {
            return !string.IsNullOrWhiteSpace(_duPath);
        }

        #region View Data

        private NotificationViewModel data = new NotificationViewModel();
        private V5MonitorConfiguration _settings = new V5MonitorConfiguration();
        #endregion

        #region Private Fields
        /// <summary>
        /// 1 minute, which becomes a 60000 ms timer interval.
        /// </summary>
        private readonly TimeSpan _keepAliveInterval = TimeSpan.FromMinutes(1);

        #endregion

        #region Constructors

        /// <summary>
        /// The tray of the program (App), which shows its windows.
        /// </summary>
        public V5MonitorApplicationContext() : this(true)
        {
        }

        /// <summary>
        /// Order matters here. The menu is built first, then the connection is made so V5Level and
        /// importantMessages are filled, and only then are the icon and important-message window
        /// drawn from them.
        /// </summary>
        internal V5MonitorApplicationContext(bool showWindows)
        {
            _showWindows = showWindows;
            EVVOTIA.V5.Shared.Settings.EVVOTIASettingsProvider evvotiaSettings = new EVVOTIA.V5.Shared.Settings.EVVOTIASettingsProvider();
            _v5Path = evvotiaSettings.V5ClientPath;
            _duPath = evvotiaSettings.DUPath;

            // The initial texts are set here, but the Popup handler below rewrites them on every
            // open, so the menu follows a language change without a restart.
            var showNotificationMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyShowNotificationsMenuItem"), ShowNotification)
            {
                DefaultItem = true
            };
            var exportMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyExportMenuItem"), ExportNotifications);
            var runV5MenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyRunV5MenuItem"), RunV5)
            {
                Visible = IsV5Installed()
            };

            var installLicenceMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyLicenceUpdate"), InstallLicence)
            {
                Visible = IsV5Installed()
            };
            var requestLicenceMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyRequestLicenceMenuItem"), RequestLicence);
            var manualValidateLicenceMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyManualLicenceValidationMenuItem"), ManualValidateLicence);
            var runSystemDiagnosticMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyRunDiagnosticsMenuItem"), RunSystemDiagnostic)
            {
                Visible = IsV5Installed()
            };
            var resetV5SystemMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyResetSystemMenuItem"), ResetV5System)
            {
                Visible = IsV5Installed()
            };

            var licensingUtilitiesMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyLicenceUtilitiesMenuItem"),
                new[]
                {
                    installLicenceMenuItem,
                    requestLicenceMenuItem,
                    manualValidateLicenceMenuItem,
                    runSystemDiagnosticMenuItem,
                    resetV5SystemMenuItem
                });

            var eMailNotificationMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyEmailNotification"), EmailNotificationServiceConsent);
            var controlPanelMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyControlPanelMenuiItem"), RunControlPanel)
            {
                Visible = IsV5Installed()
            };
            var settingsMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeySettingsMenuItem"), ShowSettings);
            var aboutMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyAboutMenuItem"), ShowAbout);
            var exitMenuItem = new MenuItem(LanguageManager.GetLanguageString("KeyExit"), Exit);

            // Initialize Tray Icon
            trayIcon = new NotifyIcon
            {
                Icon = Resources.v5green16,
                ContextMenu = new ContextMenu(new[]
                {
                    showNotificationMenuItem,
                    exportMenuItem,
                    runV5MenuItem,
                    new MenuItem("-"),
                    eMailNotificationMenuItem,
                    new MenuItem("-"),
                    licensingUtilitiesMenuItem,
                    new MenuItem("-"),
                    controlPanelMenuItem,
                    settingsMenuItem,
                    aboutMenuItem,
                    new MenuItem("-"),
                    exitMenuItem
                }),
                Visible = true
            };
            // Captures the dispatcher of the creating thread. Service callbacks may arrive on
            // other threads and use this dispatcher to reach the NotifyIcon.
            _trayIconDispatcher = Dispatcher.CurrentDispatcher;
            trayIcon.MouseClick += new MouseEventHandler(ShowImportantNotification);
            trayIcon.DoubleClick += ShowNotification;
            trayIcon.BalloonTipClicked += ShowNotification;
            // Re-reads the UI language each time the menu opens and refreshes every caption. When
            // the product is installed, it also enables Request Licence from the product's XML
            // USER setting, defaulting to enabled.
            trayIcon.ContextMenu.Popup += delegate
                                            {
                                                LanguageManager.SetLanguage(EVVOTIA.V5.Shared.UI.Styles.UISettings.ISOLanguage);
                                                showNotificationMenuItem.Text = LanguageManager.GetLanguageString("KeyShowNotificationsMenuItem");
                                                exportMenuItem.Text = LanguageManager.GetLanguageString("KeyExportMenuItem");
                                                runV5MenuItem.Text = LanguageManager.GetLanguageString("KeyRunV5MenuItem");
                                                licensingUtilitiesMenuItem.Text = LanguageManager.GetLanguageString("KeyLicenceUtilitiesMenuItem");
                                                installLicenceMenuItem.Text = LanguageManager.GetLanguageString("KeyLicenceUpdate");
                                                requestLicenceMenuItem.Text = LanguageManager.GetLanguageString("KeyRequestLicenceMenuItem");
                                                if (IsV5Installed())
                                                {
                                                    requestLicenceMenuItem.Enabled = new EVVOTIA.V5.Shared.Settings.EVVOTIASettingsProvider(_v5Path, null).Query<bool>(EVVOTIA.V5.Shared.Settings.SourceSettings.Xml, "USER", "RequestLicenceFileFromEvvotia", true);
                                                }
                                                manualValidateLicenceMenuItem.Text = LanguageManager.GetLanguageString("KeyManualLicenceValidationMenuItem");
                                                runSystemDiagnosticMenuItem.Text = LanguageManager.GetLanguageString("KeyRunDiagnosticsMenuItem");
                                                resetV5SystemMenuItem.Text = LanguageManager.GetLanguageString("KeyResetSystemMenuItem");
                                                eMailNotificationMenuItem.Text = LanguageManager.GetLanguageString("KeyEmailNotification");
                                                controlPanelMenuItem.Text = LanguageManager.GetLanguageString("KeyControlPanelMenuiItem");
                                                settingsMenuItem.Text = LanguageManager.GetLanguageString("KeySettingsMenuItem");
                                                aboutMenuItem.Text = LanguageManager.GetLanguageString("KeyAboutMenuItem");
                                                exitMenuItem.Text = LanguageManager.GetLanguageString("KeyExit");
                                            };

            // Up to 6 connection attempts, with 1 s between them. This blocks the constructing
            // thread for at least 5 s when the service never answers.
            int retries = 5;
            bool isListen = StartListen(V5Settings.ListenV5MonitorServicePort);
            while (retries > 0 && isListen == false)
            {
                Thread.Sleep(1000);
                isListen = StartListen(V5Settings.ListenV5MonitorServicePort);
                retries--;
            }

            // With no connection, a local critical notification is put in place so the icon turns
            // red and the important-message window explains why.
            if (isListen == false)
            {
                AddV5MonitorSystemNotification();
            }

            // LoadServerSettings needs _wcfClient1, so it has to run after StartListen. When the
            // connection failed it does nothing: ConnectToV5MonitorService loads them once connected.
            LoadServerSettings();
            UpdateTrayIcon();
            ShowImportantNotification();

            // One-shot timer. It stops itself in its first Tick, so validation runs once, about 1
            // s after the message loop starts, instead of inside the constructor.
            System.Windows.Forms.Timer licenceValidationTimer = new System.Windows.Forms.Timer();
            licenceValidationTimer.Interval = 1000;
            licenceValidationTimer.Tick += (o, e) =>
            {
                licenceValidationTimer.Stop();
                ValidateLicence();
            };
            licenceValidationTimer.Start();

        }

        #endregion

        /// <summary>
        /// Probes through a fresh short-lived channel rather than the subscribed one. Any failure,
        /// including an unopened factory, is logged and reported as false.
        /// </summary>
        public bool isAlive()
        {
            bool isAlive = false;
            try
            {
                var wcfClient = OpenCallChannel(out var factory);
                isAlive = wcfClient.IsAlive();
                factory.Close();
            }
            catch (Exception ex)
            {
                Log.Error("V5 Monitor is not reachable." + ex.Message, ex);
            }

            return isAlive;
        }

        /// <summary>
        /// On any exception the empty list is returned, which looks the same as every API
        /// responding.
        /// </summary>
        public List<Uri> TestAPIConnectivity()
        {
            List<Uri> failedAPIList = new List<Uri>();
            try
            {
                var wcfClient = OpenCallChannel(out var factory);
                failedAPIList = wcfClient.TestAPIConnectivity();
                factory.Close();
            }
            catch (Exception ex)
            {
                Log.Error("TestAPIConnectivity failed." + ex.Message, ex);
            }

            return failedAPIList;
        }

        /// <summary>
        /// Failures are only logged. The caller gets no indication that the consent was not stored.
        /// </summary>
        public void SetNotificationConsentSetting(bool canSend)
        {
            try
            {

                var wcfClient = OpenCallChannel(out var factory);
                wcfClient.SaveNotificationConsentSettings(canSend);
                factory.Close();
            }
            catch (Exception e)
            {
                Log.Error("Failed to save settings. " + e.Message, e);
            }
        }

        /// <summary>
        /// Refreshes from the service first. When not connected, the cached value is returned. Null
        /// means the user has never answered.
        /// </summary>
        public bool? GetNotificationConsentSetting()
        {
            LoadServerSettings();
            return _settings.NotificationConsent;
        }

        public string GetInstallationId()
        {
            LoadServerSettings();
            return _settings.InstallationId;
        }

        /// <summary>
        /// Copies into the existing _settings instance instead of replacing it, so objects holding
        /// that reference, such as the settings view model, see the new values. A null result or
        /// any exception leaves the previous values.
        /// </summary>
        private void LoadServerSettings()
        {
            try
            {
                if (_wcfClient1 != null)
                {
                    V5MonitorConfiguration settings = _wcfClient1.LoadSettings();
                    if (settings != null)
                    {
                        _settings.CopyPropertyValues(settings);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to load server settings", ex);
            }
        }

        /// <summary>
        /// Replaces all important messages with one local error entry and raises the level to
        /// Critical. Message id 212 is used when the V5MonitorService Windows service is not in the
        /// Running state, otherwise 200.
        /// </summary>
        private void AddV5MonitorSystemNotification()
        {
            lock (lockerV4Status)
            {
                int msgID = 200;

                // Mono has no service manager to ask.
                var process = Type.GetType("Mono.Runtime") == null ? new System.ServiceProcess.ServiceController("V5MonitorService") : null;
                if (process != null && process.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Log.ErrorFormat("V5 Monitor Service process status = {0}", process.Status.ToString());
                    msgID = 212;
                }

                V5Level = SeverityLevel.Critical;
                importantMessages = new[]
                {
                    new ImportantNotification
                    {
                        Type = NotificationType.Error,
                        Sender = NotificationSource.V5Monitor,
                        MessageId = msgID
                    }
                };
            }
        }

        /// <summary>
        /// Static, so windows can call it without this instance. Uses its own channel and returns
        /// false on any failure.
        /// </summary>
        public static bool SaveSettings(V5MonitorConfiguration settings)
        {
            try
            {
                var wcfClient = OpenCallChannel(out var factory);
                bool result = wcfClient.SaveSettings(settings);
                factory.Close();
                return result;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save settings. " + ex.Message, ex);
                return false;
            }
        }

        public static bool RestartService(string name)
        {
            try
            {
                var wcfClient = OpenCallChannel(out var factory);
                bool result = wcfClient.RestartService(name);
                factory.Close();
                return result;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to re-start {0} service. {1}", name, ex.Message), ex);
                return false;
            }
        }

        /// <summary>
        /// The timer is disabled while the probe or reconnect runs, so a slow call cannot let ticks
        /// pile up. It is re-enabled afterwards whatever the outcome.
        /// </summary>
        private void KeepAlive(Object obj, EventArgs myEventArgs)
        {
            keepAliveTimer.Enabled = false;
            try
            {
                if (_wcfClient1 != null)
                {
                    Log.Info("Is Alive");
                    _wcfClient1.IsAlive();
                }
                else
                {
                    Log.Info("Is Not Alive");
                    ConnectToV5MonitorService();
                }
            }
            catch (Exception ex)
            {
                // A failed probe on an existing channel is treated as a dropped connection and a
                // new subscription is attempted.
                Log.Info("KeepAlive: The listener connection has failed. Restoring connection. " + ex.Message, ex);
                ConnectToV5MonitorService();
            }

            keepAliveTimer.Enabled = true;
        }

        /// <summary>
        /// Rebuilds the subscribed channel after a drop. On success the old important window is
        /// closed first, so the one shown afterwards is rebuilt from the fresh status. On failure
        /// the local system notification takes over and the icon turns red.
        /// </summary>
        private void ConnectToV5MonitorService()
        {
            try
            {
                _wcfClient1 = OpenListenChannel();
                if (_wcfClient1.Subscribe(Environment.UserName, _settings.IsAdmin))
                {
                    Log.Info(string.Format("ConnectToV5MonitorService: Successfully subscribed to listen on {0}", _v5ChannelFactory.Endpoint.Address));
                    data.Load(_wcfClient1.GetNotifications(Environment.UserName, Environment.MachineName, false));
                    LoadServerSettings();
                    if (_importantWnd != null)
                    {
                        CloseImportantNotification();
                    }

                    _wcfClient1.GetStatus(Environment.UserName, out V5Level, out importantMessages);

                    UpdateTrayIcon();
                    if (importantMessages != null && importantMessages.Any())
                    {
                        ShowImportantNotification();
                    }
                }
                else
                {
                    // Not subscribed: the next tick tries again.
                    CloseListenChannel();
                }
            }
            catch (Exception ex)
            {
                Log.Info("ConnectToV5MonitorService: Failed to restore listener connection. " + ex.Message, ex);
                CloseListenChannel();
                AddV5MonitorSystemNotification();
                UpdateTrayIcon();
                ShowImportantNotification();
            }
        }

        /// <summary>
        /// The binding and address are made only on the first call; each try opens a channel of
        /// its own, with this instance as the callback target.
        /// </summary>
        internal bool StartListen(int Port)
        {
            // Made at the first start, whether the service answers or not: its ticks connect the
            // tray once the service is there, and keep the connection.
            if (keepAliveTimer == null)
            {
                keepAliveTimer = new System.Windows.Forms.Timer();
                keepAliveTimer.Tick += KeepAlive;
                keepAliveTimer.Interval = (int)_keepAliveInterval.TotalMilliseconds;
                keepAliveTimer.Start();
            }

            try
            {
                if (_v5EndpointAddress == null)
                {
                    // The longest timeouts a socket takes (Mono refuses TimeSpan.MaxValue) keep the
                    // idle duplex channel from being faulted between keep-alive probes. The large
                    // message size allows long notification lists.
                    NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
                    {
                        ReceiveTimeout = TimeSpan.FromMilliseconds(int.MaxValue),
                        SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue),
                        MaxReceivedMessageSize = int.MaxValue
                    };

                    EndpointAddress endpointAddress = new EndpointAddress(string.Format("net.tcp://localhost:{0}/V5MonitorService", Port));

                    _v5Binding = binding;
                    _v5EndpointAddress = endpointAddress;
                }

                _wcfClient1 = OpenListenChannel();
                // The status is fetched before subscribing, so the level and messages are already
                // set even when Subscribe returns false.
                _wcfClient1.GetStatus(Environment.UserName, out V5Level, out importantMessages);

                bool isListenerStarted = _wcfClient1.Subscribe(Environment.UserName, _settings.IsAdmin);
                if (isListenerStarted)
                {

                    Log.Info(string.Format("Successfully subscribed to listen on {0}", _v5ChannelFactory.Endpoint.Address));

                    // The false argument is passed here, while export passes true.
                    data.Load(_wcfClient1.GetNotifications(Environment.UserName, Environment.MachineName, false));
                    return true;
                }
                else
                {
                    Log.Error("Failed to subscribe to V5 Monitor Service");
                    CloseListenChannel();
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start V5 listener " + ex.Message, ex);
                CloseListenChannel();

                return false;
            }
        }

        private void StopListen()
        {
            try
            {
                if (keepAliveTimer != null)
                {
                    keepAliveTimer.Stop();
                    keepAliveTimer.Dispose();
                    keepAliveTimer = null;
                }

                if (_v5ChannelFactory == null || _wcfClient1 == null)
                    return;

                // On the subscribed channel: the service finds the subscriber by its channel.
                _wcfClient1.Unsubscribe();
                _wcfClient1 = null;

                _v5ChannelFactory.Close();
                _v5ChannelFactory = null;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to disconnect listener " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Opens the channel the tray subscribes on, in place of the one before.
        /// </summary>
        private IV5MonitorService OpenListenChannel()
        {
            CloseListenChannel();
            return Client.OpenChannel(() => new DuplexChannelFactory<IV5MonitorService>(this, _v5Binding, _v5EndpointAddress), out _v5ChannelFactory);
        }

        /// <summary>
        /// Drops the subscribed channel at once (Abort), as it failed or is not subscribed.
        /// </summary>
        private static void CloseListenChannel()
        {
            if (_v5ChannelFactory != null)
            {
                _v5ChannelFactory.Abort();
                _v5ChannelFactory = null;
            }
            _wcfClient1 = null;
        }

        /// <summary>
        /// A channel for one call; the caller closes its factory after the call.
        /// </summary>
        private static IV5MonitorServiceBase OpenCallChannel(out ChannelFactory<IV5MonitorServiceBase> factory)
        {
            return Client.OpenChannel(() => new ChannelFactory<IV5MonitorServiceBase>(_v5Binding, _v5EndpointAddress), out factory);
        }

        #region IMessageCallback methods

        /// <summary>
        /// Service callback. The item is always added to the list view. The popup filter below only
        /// decides whether a balloon tip is shown.
        /// </summary>
        public void OnMessageAdded(Notification message)
        {
            Log.Info(string.Format("Notification messages {0} received", message.ID));

            NotificationItem item = new NotificationItem(message);
            if (_showWindows)
            {
                // The notification window's list, kept on the WPF application's thread.
                data.AddNotification(item);
            }

            // Each sender has its own popup switch in the settings. Relayed messages never produce
            // a balloon.
            if (((message.Sender == NotificationSource.V5) && _settings.PopupLicenceNotification == false) ||
               ((message.Sender == NotificationSource.DataUpdate) && _settings.PopupDataUpdateNotification == false) ||
               ((message.Sender == NotificationSource.QuickUpdate) && _settings.PopupQuickUpdateNotification == false) ||
               ((message.Sender == NotificationSource.WLTPNormalisation) && _settings.PopupWLTPNotification == false) ||
               ((message.Sender == NotificationSource.V5LicensedFunction) && _settings.PopupLicensedProcedureNotification == false) ||
                (message.Sender == NotificationSource.V5Update && _settings.PopupV5UpdateNotification == false) ||
               ((message.Sender == NotificationSource.V5Monitor) && _settings.PopupSystemNotification == false) ||
                message.Relayed == true)
            {
                return;
            }

            InvokeOnTray(new Action(() =>
            {
                // Caps the balloon text at 256 characters: 253 characters plus "..." gives 256. A
                // 300-character message shows its first 253 characters.
                if (item.Message.Length > 256)
                {
                    trayIcon.BalloonTipText = item.Message.Substring(0, 253) + "...";
                }
                else
                {
                    trayIcon.BalloonTipText = item.Message;
                }
                switch (message.Type)
                {
                    case NotificationType.Error:
                        trayIcon.BalloonTipIcon = ToolTipIcon.Error;
                        break;
                    case NotificationType.Info:
                        trayIcon.BalloonTipIcon = ToolTipIcon.Info;
                        break;
                    case NotificationType.Warning:
                        trayIcon.BalloonTipIcon = ToolTipIcon.Warning;
                        break;
                    case NotificationType.Debug:
                        trayIcon.BalloonTipIcon = ToolTipIcon.None;
                        break;
                }

                // Types not listed in the switch keep the previous icon.
                trayIcon.BalloonTipTitle = message.Sender.Name();
                trayIcon.Visible = true;
                trayIcon.ShowBalloonTip(_settings.ShowTime);
            }));
        }

        /// <summary>
        /// Runs the action on the tray's thread, which owns the icon. Without windows it runs on
        /// the calling thread: Mono's dispatcher does not return from its invokes.
        /// </summary>
        private void InvokeOnTray(Action action)
        {
            if (_showWindows)
            {
                _trayIconDispatcher.Invoke(DispatcherPriority.Send, action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Takes a snapshot of the level and count under the lock and updates the icon outside it
        /// through the tray dispatcher, so the lock is not held during the UI call.
        /// </summary>
        internal void UpdateTrayIcon()
        {
            int count = 0;
            SeverityLevel level = SeverityLevel.Success;

            lock (lockerV4Status)
            {
                if (importantMessages != null)
                {
                    count = importantMessages.Length;
                }
                level = V5Level;
            }

            InvokeOnTray(new Action(() =>
            {
                switch (level)
                {
                    case SeverityLevel.Success:
                        trayIcon.Icon = Resources.v5green16;
                        break;
                    case SeverityLevel.Inform:
                        trayIcon.Icon = Resources.v5yellow16;
                        break;
                    case SeverityLevel.Critical:
                        trayIcon.Icon = Resources.v5red16;
                        break;
                }

                // Chooses the singular or plural text for the count. NotifyIcon.Text throws when
                // set to more than 63 characters, so the translated texts have to stay short.
                if (count == 0)
                {
                    trayIcon.Text = "V5 Monitor";
                }
                else if (count == 1)
                {
                    trayIcon.Text = "V5 Monitor: " + string.Format(LanguageManager.GetLanguageString("KeyImportantNotificationTxt"), count);
                }
                else if (count > 1)
                {
                    trayIcon.Text = "V5 Monitor: " + string.Format(LanguageManager.GetLanguageString("KeyImportantNotificationsTxt"), count);
                }
            }));
        }

        /// <summary>
        /// Service callback. The level and messages are swapped together under the lock, then the
        /// icon and the important window are redrawn.
        /// </summary>
        public void OnV5StatusChanged(SeverityLevel level, ImportantNotification[] messages)
        {
            lock (lockerV4Status)
            {
                V5Level = level;
                importantMessages = messages;
            }

            UpdateTrayIcon();
            ShowImportantNotification();
        }

        /// <summary>
        /// Raises notification 61119 with the service URL as its argument.
        /// </summary>
        public void SendDocServiceFailNotification(string docServiceUrl)
        {
            try
            {
                Log.Info("SendNotification called for Doc Service Connectivity issue");
                Client.Send(61119, new object[] { docServiceUrl }, NotificationType.Info, NotificationSource.V5Monitor, string.Empty, V5Settings.EVVOTIALicence);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error on SendDocServiceFailNotification - {0}", ex);
            }
        }

        public void OnValidateLicence()
        {
            ValidateLicence();
        }

        private void EmailNotificationServiceConsent(object sender, EventArgs e)
        {
            try
            {
                Log.Info("Opening Email Notification Service Dialog...");
                NotificationSvcUserConsent();
            }
            catch (Exception exception)
            {
                Log.Error("Failed to update Email Notification Service Setting " + exception.Message, exception);
            }
        }


        /// <summary>
        /// When no consent is stored yet, the first-time dialog asks for it and the answer is
        /// saved. The update dialog is then always shown with the current value.
        /// </summary>
        private void NotificationSvcUserConsent()
        {
            var notificationUserConsentOptions = GetNotificationConsentSetting();
            bool isUserConsented; 

            if (notificationUserConsentOptions == null)
            {
                isUserConsented = ShowNotificationsConsentDialog();
                SetNotificationConsentSetting(isUserConsented);
            }
            else
            {
                isUserConsented = (bool)notificationUserConsentOptions;
            }
            ShowNotificationsConsentDialog(isUserConsented);
        }

        private static void ShowNotificationsConsentDialog(bool isConsented)
        {
            try
            {
                var updateEmailNotificationServiceConsentViewModel = new UI.ViewModel.UpdEmailNotificationSvcConsentViewModel();
                updateEmailNotificationServiceConsentViewModel.IsNotificationConsented = isConsented;

                EVVOTIA.V5.Shared.UI.Styles.StylesManager.Show<UI.ViewModel.UpdEmailNotificationSvcConsentViewModel, UI.View.UpdateEmailNotificationServiceConsentWindow>(null, updateEmailNotificationServiceConsentViewModel, true, false);
            }
            catch (Exception e)
            {
                Log.Error("Failed to Open UpdateEmailNotificationServiceConsentWindow", e);
            }

        }

        /// <summary>
        /// Anything other than Yes, including a closed dialog or an exception, counts as no
        /// consent.
        /// </summary>
        private static bool ShowNotificationsConsentDialog()
        {
            var isUserConsented = false;
            try
            {
                var emailNotificationServiceConsentViewModel = new EVVOTIA.V5.V5Monitor.Shared.UI.ViewModel.EmailNotificationServiceConsentViewModel();
                EVVOTIA.V5.Shared.UI.Styles.StylesManager.Show<EVVOTIA.V5.V5Monitor.Shared.UI.ViewModel.EmailNotificationServiceConsentViewModel, EVVOTIA.V5.V5Monitor.Shared.UI.View.EmailNotificationServiceConsentWindow>(null, emailNotificationServiceConsentViewModel, true, false);
                switch (emailNotificationServiceConsentViewModel.Result.Value)
                {
                    case MessageBoxResult.Yes:
                        isUserConsented = true;
                        break;
                    case MessageBoxResult.No:
                        isUserConsented = false;
                        break;
                }
                return isUserConsented;
            }
            catch (Exception e)
            {
                Log.Error("Failed to ShowNotificationsConsentDialog", e);
                return isUserConsented;
            }
        }

        /// <summary>
        /// Only starts CliApp.exe from the product folder and does not wait for it. Start failures
        /// are only logged.
        /// </summary>
        private void ValidateLicence()
        {
            try
            {
                if (IsV5Installed())
                {
                    Log.Info("Start licence validation...");
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(_v5Path, "CliApp.exe"));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to start Validate licence. " + ex.Message, ex);
            }
        }

        #endregion

        #region Events

        private void ValidateLicence(object sender, EventArgs e)
        {
            ValidateLicence();
        }

        private void InstallLicence(object sender, EventArgs e)
        {
            try
            {
                if (IsV5Installed())
                {
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(_v5Path, "EVVOTIA.V5.LicenceUpdate.exe"));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to run EVVOTIA.V5.LicenceUpdate.exe. " + ex.Message, ex);
            }
        }

        private void RequestLicence(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://licensing.example/request-licence");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to Request licence. " + ex.Message, ex);
            }
        }

        private void ManualValidateLicence(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://licensing.example/validation-code");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to Manual Validate licence. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The tool is expected under the 32-bit Common Files folder. When it cannot be started,
        /// notification 57 is shown.
        /// </summary>
        private void RunSystemDiagnostic(object sender, EventArgs e)
        {
            try
            {
                string commonFilesPath = Environment.ExpandEnvironmentVariables("%COMMONPROGRAMFILES(x86)%");
                string v5MonitorPath = @"\EVVOTIA\V5 Monitor\EVVOTIA.V5.DiagnosticTool.UI.exe";
                string path = commonFilesPath + v5MonitorPath;
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to run system diagnostic. " + ex.Message, ex);
                EVVOTIA.V5.Shared.UI.Styles.StylesManager.ShowNotification((Window)null, 57, null, "", false);
            }
        }

        private void ResetV5System(object sender, EventArgs e)
        {
            try
            {
                if (IsV5Installed())
                {
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(_v5Path, "EVVOTIA.V5.Cleaner.exe"));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to reset V5 system. " + ex.Message, ex);
            }
        }

        private void RunV5(object sender, EventArgs e)
        {
            try
            {
                if (IsV5Installed())
                {
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(_v5Path, "EVVOTIA.V5.exe"));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to run V5. " + ex.Message, ex);
            }
        }

        private void RunControlPanel(object sender, EventArgs e)
        {
            try
            {
                if (IsV5Installed())
                {
                    System.Diagnostics.Process.Start(System.IO.Path.Combine(_v5Path, "EVVOTIA.V5.ControlPanel.exe"));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to run V5 Control Panel.  " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only one settings window at a time. A second request activates it, and the Closed
        /// handler clears the reference so the next request builds a new one.
        /// </summary>
        private void ShowSettings(Object sender, EventArgs e)
        {
            if (settingsWnd == null)
            {
                LoadServerSettings();
                settingsWnd = new SettingsWindow();
                settingsWnd.Closed += new EventHandler(settingsWindow_Closed);
                var vm = new UI.ViewModel.SettingsViewModel(_settings);
                settingsWnd.DataContext = vm;
                settingsWnd.Show();
            }
            else
            {
                settingsWnd.Activate();
            }
        }

        private void ShowNotification(object sender, EventArgs e)
        {
            if (notificationWnd == null)
            {
                notificationWnd = new NotificationWindow();
                notificationWnd.Closed += new EventHandler(notificationWindow_Closed);
                EVVOTIA.V5.Shared.UI.Styles.StylesManager.Show(notificationWnd, data, false, false);
            }
            else
            {
                notificationWnd.Activate();
            }
        }

        /// <summary>
        /// The full notification list is fetched from the service only after the user picks a file.
        /// Message 203 is shown when nothing is returned or the CSV write fails.
        /// </summary>
        private void ExportNotifications(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".csv";
            dlg.Filter = LanguageManager.GetLanguageString("KeyCSVFilterLabel");
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                List<Notification> messages = Client.GetNotification("localhost", V5Settings.ListenV5MonitorServicePort, true);
                if (messages == null)
                {
                    Log.Error("No notification returned");
                }

                if (messages == null || !Client.ExportToCSV(messages, dlg.FileName, EVVOTIA.V5.Shared.UI.Styles.UISettings.ISOLanguage))
                {
                    EVVOTIA.V5.Shared.UI.Styles.StylesManager.ShowNotification((Window)null, 203, null, "", false);
                }
            }
        }

        private void ShowAbout(object sender, EventArgs e)
        {
            if (aboutWnd == null)
            {
                aboutWnd = new AboutWindow();
                // Clearing the reference on close lets the next click create a new window instead
                // of activating a closed one.
                aboutWnd.Closed += (s, e1) => { aboutWnd = null; };
                EVVOTIA.V5.Shared.UI.Styles.StylesManager.Show(aboutWnd, new AboutViewModel(), false, false);
            }
            else
            {
                aboutWnd.Activate();
            }
        }

        /// <summary>
        /// Only a left click opens the important window. A right click is left to the context menu.
        /// </summary>
        private void ShowImportantNotification(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ShowImportantNotification();
            }
        }

        internal void ShowImportantNotification()
        {
            if (_showWindows)
            {
                ShowImportantNotificationWindow();
            }
        }

        /// <summary>
        /// Creates, refreshes or closes the single important-message window to match
        /// importantMessages, all under the status lock. The UI work runs at ContextIdle priority
        /// on the window's dispatcher.
        /// </summary>
        private void ShowImportantNotificationWindow()
        {
            lock (lockerV4Status)
            {
                ImportantNotificationViewModel vm = new ImportantNotificationViewModel();
                vm.Notifications = new ObservableCollection<ImportantNotificationItem>((importantMessages ?? new ImportantNotification[0]).Select(n => new ImportantNotificationItem(n)));

                // A window is created only when there is at least one message.
                if (importantWnd == null) // There is no important message window despite there could have important notification.
                {
                    if (importantMessages != null && importantMessages.Length > 0)
                    {
                        importantWnd = new ImportantNotificationWindow();
                        importantWnd.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            importantWnd.DataContext = vm;
                            importantWnd.Closed += (sender, e) => { importantWnd = null; };
                            importantWnd.Show();
                        }));
                    }
                }
                else // There is the important message window.
                {
                    if (importantMessages != null && importantMessages.Length > 0)
                    {
                        importantWnd.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            importantWnd.DataContext = vm;
                            importantWnd.Activate();
                            importantWnd.UpdateLayout();

                            // After the new content is laid out, the window is placed again, since
                            // its size may have changed.
                            importantWnd.ResetPosition();
                        }));
                    }
                    else
                    {
                        // When no messages remain, an open window is closed, and its Closed
                        // handler clears the reference.
                        importantWnd.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() =>
                        {
                            importantWnd.Close();
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Closed before a new connection's status is shown, so that the window is made anew.
        /// </summary>
        private void CloseImportantNotification()
        {
            importantWnd.Close();
        }

        private void notificationWindow_Closed(object sender, EventArgs e)
        {
            notificationWnd = null;
        }

        private void settingsWindow_Closed(object sender, EventArgs e)
        {
            settingsWnd = null;
        }

        /// <summary>
        /// Unsubscribes before hiding the icon and shutting down. Hiding the icon first keeps a
        /// stale icon from staying in the tray after the process ends.
        /// </summary>
        private void Exit(object sender, EventArgs e)
        {
            StopListen();
            _trayIconDispatcher.Invoke(new Action(() =>
            {
                trayIcon.Visible = false;
            }));
            Application.Current.Shutdown();
        }

        #endregion
    }
}
