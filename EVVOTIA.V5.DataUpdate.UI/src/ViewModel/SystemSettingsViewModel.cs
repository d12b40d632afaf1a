/*
 * Backs the system settings dialog: it loads the stored SystemConfiguration and the statistics
 * consent through IDataLayerService, copies them into bindable properties, and writes them back on
 * Save. Each editable setter raises its change notification and recomputes IsSaveSettingsEnabled
 * by comparing every field with the loaded configuration, and Close uses the same comparison to
 * offer a save before the view closes. Proxy mode and authentication scheme edits drive
 * ControlState, which enables or disables the proxy fields, while a stored open-jaw automatic
 * proxy type survives saves as long as the mode stays AUTO. Start, Pause/Resume and Stop call the
 * service through the data layer, toggle the action buttons and broadcast the change through the
 * parent's messenger, with the first button state taken from the live service status.
 */
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Model.Proxy;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// View model for the System Settings dialog.
    /// </summary>
    public class SystemSettingsViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.ObservableObject
    {
        #region Private Variables

        /// <summary>
        /// Used only by NotifySubscribers to reach the parent controller's messenger.
        /// </summary>
        private MainViewModel _parent;
        private IDataLayerService _dataLayer;
        /// <summary>
        /// The configuration loaded in Initialize; it is both the baseline HaveSettingsChanged
        /// compares against and the object Save overwrites in place, so after a Save the new values
        /// become the baseline.
        /// </summary>
        private SystemConfiguration _sc;
        private bool _isV5Installed;
        private string _evvotiaServerUser;
        private string _evvotiaServerPassword;
        private string _proxyServerUser;
        private string _proxyServerPassword;
        private AuthenticationScheme _proxyServerAuthenticationScheme;
        private string _proxyServerAddress;
        private string _proxyServerPort;
        private bool _offlineMode;
        private bool _showPassword;
        private bool _canShowPassword;
        private bool _enableDisableStartButton;
        private bool _enableDisableStopButton;
        private bool _enableDisablePauseResumeButton;
        /// <summary>
        /// True while the next Pause/Resume press will pause the service, false after a pause; it
        /// starts true and RestoreActionButtonState sets it from the live status.
        /// </summary>
        private bool _isPaused = true;
        /// <summary>
        /// Starts with the Pause caption, matching the initial true value of _isPaused.
        /// </summary>
        private string _pauseResumeButtonCaption = LanguageManager.GetLanguageString("KeyPause");
        /// <summary>
        /// Screen-side proxy mode; SetProxyConfigType converts between it and the stored ProxyType
        /// in both directions.
        /// </summary>
        private ProxyConfigMode _systemSettingsProxyConfigMode;
        private bool _isUserNameEnabled;
        private bool _isPasswordEnabled;
        private bool _isAuthenticationEnabled;
        private bool _isAddressEnabled;
        private bool _isPortEnabled;
        private bool _isSaveSettingsEnabled;
        private bool _isStatsConsented;
        /// <summary>
        /// Normally written through the DBUserDataDir setter, but Initialize may assign it directly
        /// when the stored folder is missing.
        /// </summary>
        private string _dbUserDataDir;
        private bool _backUpQueries;
        private bool _backUpSegments;
        private bool _backUpUDVs;

        #region Commands

        private DelegateCommand _saveCommand;
        private DelegateCommand _checkCommand;
        private DelegateCommand _closeCommand;
        private DelegateCommand _startCommand;
        private DelegateCommand _pauseCommand;
        private DelegateCommand _stopCommand;
        private DelegateCommand _proxyConfigModeCommand;
        private DelegateCommand _installLicenceCommand;
        private DelegateCommand _openDBUserDataFolderLocCommand;
        /// <summary>
        /// Backs IsShowEnabled, which is true only after a folder that exists has been accepted by
        /// DBUserDataDir.
        /// </summary>
        private bool _isShowEnabled;
        /// <summary>
        /// Backs IsUserDataEnabled, which Initialize sets from whether any user data folder path is
        /// configured.
        /// </summary>
        private bool _isUserDataEnabled;
        private DelegateCommand _changeDBUserDataFolderCommand;

        #endregion Commands

        #endregion Private Variables

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SystemSettingsViewModel ()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Main view model.</param>
        public SystemSettingsViewModel (MainViewModel parent)
        {
            // Only this constructor runs Initialize; the parameterless one leaves _parent,
            // _dataLayer and _sc unset.
            _parent = parent;

            Initialize();
        }

        /// <summary>
        /// Command for show privacy policy
        /// </summary>
        public DelegateCommand ShowPrivacyPolicyCommand { get; set; }

        /// <summary>
        /// Initial the view model.
        /// </summary>
        private void Initialize ()
        {
            // Loads the stored settings into the properties, sets up field and button enablement,
            // and finishes with Save disabled.
            App.Logger.Info("Entering SystemSettingsViewModel.Initialize()...");

            // The same data layer instance serves every later load, save and service call in this
            // view model.
            _dataLayer = DependencyFactory.Resolve<IDataLayerService>();
            _sc = _dataLayer.GetSystemSettings();
            bool? statsSetting = _dataLayer.GetStatsSetting();
            // A missing (null) statistics setting counts as not consented.
            IsStatsConsented = statsSetting.HasValue && statsSetting.Value;

            // Without a configuration the method stops here, so the remaining properties,
            // ShowPrivacyPolicyCommand and the button states keep their defaults.
            if (_sc == null)
            {
                return;
            }

            EVVOTIAServerUser = _sc.RemoteServerUserName;
            EVVOTIAServerPassword = _sc.RemoteServerPassword;

            EVVOTIASettingsProvider jsp = new EVVOTIASettingsProvider();
            // The V5 client counts as installed when the settings provider reports a non-empty
            // client path.
            IsV5Installed = !string.IsNullOrEmpty(jsp.V5ClientPath);

            //// Proxy settings
            SetProxyConfigType();
            // For AUTOMATIC_OPEN_JAW_ONLY the address and port fields stay empty; Save and
            // HaveSettingsChanged then leave the stored host and port alone while
            // KeepsOpenJawProxy holds.
            ProxyServerAddress = (_sc.ProxyType == ProxyType.AUTOMATIC_OPEN_JAW_ONLY) ? null : _sc.ProxyHost;
            // A stored port of 0 or less shows as an empty field; Save and HaveSettingsChanged
            // read an empty field back as 0, so a stored 0 round-trips without counting as a
            // change.
            ProxyServerPort = (_sc.ProxyType == ProxyType.AUTOMATIC_OPEN_JAW_ONLY || _sc.ProxyPort <= 0) ? null : _sc.ProxyPort.ToString();
            ProxyServerUser = _sc.ProxyUserName;
            ProxyServerPassword = _sc.ProxyPassword;
            // SetProxyConfigType has already set the mode, which matters because this setter runs
            // ControlState, and ControlState reads the mode.
            ProxyServerAuthenticationScheme = _sc.ProxyAuthenticationScheme;
            OfflineMode = _sc.OfflineMode;
            BackUpQueries = _sc.BackUpQueries;
            BackUpSegments = _sc.BackUpSegments;
           
            BackUpUDVs = _sc.BackUpUDVs;

            // User Data folder
            try
            {
                // An empty path disables the user data section; a non-empty path goes through the
                // validating DBUserDataDir setter.
                if (!string.IsNullOrEmpty(_sc.DatabaseUserDataDirectory))
                {
                    // Enable the Show button.
                    IsUserDataEnabled = true;

                    // Save the User Data folder path to DBUserDataDir.
                    DBUserDataDir = _sc.DatabaseUserDataDirectory;
                }
                else
                {
                    IsUserDataEnabled = false;
                }
            }
            catch (Exception)
            {
                // Reached when the DBUserDataDir setter throws for a folder that does not exist;
                // the raw path is kept in the field so the configured value is not lost, while
                // IsUserDataEnabled has already become true and IsShowEnabled is left false.
                _dbUserDataDir = _sc.DatabaseUserDataDirectory;

                App.Logger.ErrorFormat("Invalid UserData Folder: {0}.", _sc.DatabaseUserDataDirectory);
            }

            //// Action buttons settings
            if (_sc.ServiceEnabled)
            {
                EnableDisableStartButton = false;
                EnableDisableStopButton = true;
                EnableDisablePauseResumeButton = true;
            }
            else
            {
                EnableDisableStartButton = true;
                EnableDisableStopButton = false;
                EnableDisablePauseResumeButton = false;
            }

            // Privacy policy command is created here only, so it stays null when Initialize
            // returned early.
            InitializeShowPrivacyPolicyCommands();

            // Runs after the ServiceEnabled presets so the live status wins; a PAUSED status
            // leaves the Pause/Resume button as preset.
            RestoreActionButtonState();

            // Applies the loaded proxy mode and scheme to the enablement of the proxy fields.
            ConfigProxy(null);

            // The setters above each recomputed Save enablement while the fields were being filled
            // one by one, so the button is reset to disabled once loading is done.
            IsSaveSettingsEnabled = false;

            App.Logger.Info("Exiting SystemSettingsViewModel.Initialize()...");
        }


        /// <summary>
        /// Initialize Show Privacy Policy Commands
        /// </summary>
        private void InitializeShowPrivacyPolicyCommands()
        {
            this.ShowPrivacyPolicyCommand = new DelegateCommand(items =>
            {
                // The handler ignores its command argument and always opens the same privacy
                // policy content.
                StylesManager.ShowTutorial(null, "KeyPrivacyPolicy", "PrivacyPolicy", false);
            });
        }
        #endregion Constructor
        #region Properties
        /// <summary>
        /// Get or set the EVVOTIA Server user name.
        /// </summary>
        public string EVVOTIAServerUser
        {
            get
            {
                return _evvotiaServerUser;
            }

            set
            {
                _evvotiaServerUser = value;

                RaisePropertyChanged("EVVOTIAServerUser");

                // Every editable setter recomputes Save enablement this way, so the Save button
                // turns on as soon as any field differs from _sc and off again when it is edited
                // back to the stored value.
                UpdateSaveSettings();
            }
        }
        /// <summary>
        ///  Get or Set if V5 client installed
        /// </summary>
        public bool IsV5Installed
        {
            get { return _isV5Installed; }
            set
            {
                _isV5Installed = value;
                RaisePropertyChanged("IsV5Installed");
            }
        }

        /// <summary>
        /// Get or set the EVVOTIA SErver password.
        /// </summary>
        public string EVVOTIAServerPassword
        {
            get
            {
                return _evvotiaServerPassword;
            }

            set
            {
                _evvotiaServerPassword = value;

                RaisePropertyChanged("EVVOTIAServerPassword");

                UpdateSaveSettings();

                // Clearing the password allows showing it, so a newly typed password can be
                // revealed; nothing here sets this back to false except Save.
                if (string.IsNullOrEmpty(_evvotiaServerPassword))
                {
                    CanShowPassword = true;
                }
            }
        }

        /// <summary>
        /// Get or set the Proxy user name.
        /// </summary>
        public string ProxyServerUser
        {
            get
            {
                return _proxyServerUser;
            }

            set
            {
                _proxyServerUser = value;

                RaisePropertyChanged("ProxyServerUser");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Get or set the Proxy password.
        /// </summary>
        public string ProxyServerPassword
        {
            get
            {
                return _proxyServerPassword;
            }

            set
            {
                _proxyServerPassword = value;

                RaisePropertyChanged("ProxyServerPassword");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Get or set the Proxy authentication scheme.
        /// </summary>
        public AuthenticationScheme ProxyServerAuthenticationScheme
        {
            get
            {
                return _proxyServerAuthenticationScheme;
            }

            set
            {
                _proxyServerAuthenticationScheme = value;

                // ControlState runs before the notification so the user name and password fields
                // are enabled or disabled for the new scheme; ANONYMOUS disables both.
                ControlState();

                RaisePropertyChanged("ProxyServerAuthenticationScheme");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Get or set the Proxy server address.
        /// </summary>
        public string ProxyServerAddress
        {
            get
            {
                return _proxyServerAddress;
            }

            set
            {
                _proxyServerAddress = value;

                RaisePropertyChanged("ProxyServerAddress");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Get or set the Proxy server port.
        /// </summary>
        public string ProxyServerPort
        {
            get
            {
                return _proxyServerPort;
            }

            set
            {
                _proxyServerPort = value;

                RaisePropertyChanged("ProxyServerPort");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Get or set the OfflineMode.
        /// </summary>
        public bool OfflineMode
        {
            get
            {
                return _offlineMode;
            }

            set
            {
                _offlineMode = value;

                RaisePropertyChanged("OfflineMode");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Indicates the password should be shown.
        /// </summary>
        public bool ShowPassword
        {
            get
            {
                return _showPassword;
            }

            set
            {
                _showPassword = value;

                RaisePropertyChanged("ShowPassword");
            }
        }

        /// <summary>
        /// Indicates the password can be shown.
        /// </summary>
        public bool CanShowPassword
        {
            get
            {
                return _canShowPassword;
            }

            set
            {
                _canShowPassword = value;

                RaisePropertyChanged("CanShowPassword");
            }
        }

        /// <summary>
        /// Get or set the Pause/Resume button caption.
        /// </summary>
        public string PauseResumeButtonCaption
        {
            get
            {
                return _pauseResumeButtonCaption;
            }

            set
            {
                _pauseResumeButtonCaption = value;

                RaisePropertyChanged("PauseResumeButtonCaption");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Start button.
        /// </summary>
        public bool EnableDisableStartButton
        {
            get
            {
                return _enableDisableStartButton;
            }

            set
            {
                _enableDisableStartButton = value;

                RaisePropertyChanged("EnableDisableStartButton");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Stop button.
        /// </summary>
        public bool EnableDisableStopButton
        {
            get
            {
                return _enableDisableStopButton;
            }

            set
            {
                _enableDisableStopButton = value;

                RaisePropertyChanged("EnableDisableStopButton");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Pause-Resume button.
        /// </summary>
        public bool EnableDisablePauseResumeButton
        {
            get
            {
                return _enableDisablePauseResumeButton;
            }

            set
            {
                _enableDisablePauseResumeButton = value;

                RaisePropertyChanged("EnableDisablePauseResumeButton");
            }
        }

        /// <summary>
        /// Get or set the proxy configuration mode.
        /// </summary>
        public ProxyConfigMode SystemSettingsProxyConfigMode
        {
            get
            {
                return _systemSettingsProxyConfigMode;
            }

            set
            {
                _systemSettingsProxyConfigMode = value;

                RaisePropertyChanged("SystemSettingsProxyConfigMode");

                UpdateSaveSettings();
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Proxy manual username.
        /// </summary>
        public bool IsUserNameEnabled
        {
            get
            {
                return _isUserNameEnabled;
            }

            set
            {
                _isUserNameEnabled = value;

                RaisePropertyChanged("IsUserNameEnabled");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Proxy manual password.
        /// </summary>
        public bool IsPasswordEnabled
        {
            get
            {
                return _isPasswordEnabled;
            }

            set
            {
                _isPasswordEnabled = value;

                RaisePropertyChanged("IsPasswordEnabled");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Proxy authentication scheme.
        /// </summary>
        public bool IsAuthenticationEnabled
        {
            get
            {
                return _isAuthenticationEnabled;
            }

            set
            {
                _isAuthenticationEnabled = value;

                RaisePropertyChanged("IsAuthenticationEnabled");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Proxy manual address.
        /// </summary>
        public bool IsAddressEnabled
        {
            get
            {
                return _isAddressEnabled;
            }

            set
            {
                _isAddressEnabled = value;

                RaisePropertyChanged("IsAddressEnabled");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Proxy manual port.
        /// </summary>
        public bool IsPortEnabled
        {
            get
            {
                return _isPortEnabled;
            }

            set
            {
                _isPortEnabled = value;

                RaisePropertyChanged("IsPortEnabled");
            }
        }

        /// <summary>
        /// Get or set the Enable/Disable of the Save setting button.
        /// </summary>
        public bool IsSaveSettingsEnabled
        {
            get
            {
                return _isSaveSettingsEnabled;
            }

            set
            {
                _isSaveSettingsEnabled = value;

                RaisePropertyChanged("IsSaveSettingsEnabled");
            }
        }

        /// <summary>
        /// Raises no change notification and does not affect Save enablement; the value is stored
        /// only when Check runs.
        /// </summary>
        public bool IsStatsConsented
        {
            get
            {
                return _isStatsConsented;
            }
            set
            {
                _isStatsConsented = value;
            }
        }

        public string DBUserDataDir
        {
            get
            {
                return _dbUserDataDir;
            }
            set
            {
                // The path passed through UNCPath.GetUNCPath is the one checked, stored and later
                // saved.
                value = UNCPath.GetUNCPath(value);

                // A path is accepted only when the folder exists; otherwise the field keeps its
                // previous value.
                if (Directory.Exists(value))
                {
                    _dbUserDataDir = value;

                    // Open the button enabled in case the UserData folder path points to a place that exists.
                    IsShowEnabled = true;
                }
                else
                {
                    // Open the button disabled in case the UserData folder path does not exist.
                    IsShowEnabled = false;

                    // Rejects the path after turning the Show button off; no change notification
                    // is raised and Save enablement is not recomputed.
                    throw new FormatException();
                }
                

                // Reached only for an existing folder, including when ChangeFolder returns the
                // unchanged current folder after a cancelled dialog.
                RaisePropertyChanged("DBUserDataDir");

                UpdateSaveSettings();
            }
        }

        public bool BackUpQueries
        {
            get { return _backUpQueries; }
            set
            {
                _backUpQueries = value;
                RaisePropertyChanged("BackUpQueries");
                UpdateSaveSettings();
            }
        }

        public bool BackUpSegments
        {
            get { return _backUpSegments; }
            set
            {
                _backUpSegments = value;
                RaisePropertyChanged("BackUpSegments");
                UpdateSaveSettings();
            }
        }

        public bool BackUpUDVs
        {
            get { return _backUpUDVs; }
            set
            {
                _backUpUDVs = value;
                RaisePropertyChanged("BackUpUDVs");
                UpdateSaveSettings();
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// The Save command.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get
            {
                // Each command is created on first read and then cached, so every binding gets the
                // same instance.
                if (this._saveCommand == null)
                {
                    this._saveCommand = new DelegateCommand(this.Save);
                }

                return this._saveCommand;
            }
        }      

        /// <summary>
        /// The Check command.
        /// </summary>
        public DelegateCommand CheckCommand
        {
            get
            {
                if (this._checkCommand == null)
                {
                    this._checkCommand = new DelegateCommand(this.Check);
                }

                return this._checkCommand;
            }
        }

        /// <summary>
        /// Saves the statistics consent setting.
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void Check(object state)
        {
            // Persists consent immediately and separately from Save, so it is not part of
            // HaveSettingsChanged.
            _dataLayer.SaveStatsSetting(IsStatsConsented);
        }

        /// <summary>
        /// Local Save command
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void Save(object state)
        {
            // Copies every field back into _sc, mutating the loaded configuration, then hands it
            // to the data layer.
            _sc.RemoteServerUserName = EVVOTIAServerUser;
            _sc.RemoteServerPassword = EVVOTIAServerPassword;
            // Writes the converted mode into _sc.ProxyType unless the stored open-jaw type is
            // being kept.
            SetProxyConfigType(true);
            // Host and port are skipped for a kept open-jaw type because the address and port
            // fields were left empty on load.
            if (!KeepsOpenJawProxy)
            {
                _sc.ProxyHost = ProxyServerAddress;
                // Expects the port field to be empty or an integer string; empty is stored as 0.
                _sc.ProxyPort = string.IsNullOrEmpty(ProxyServerPort) ? 0 : int.Parse(ProxyServerPort);
            }
            _sc.ProxyUserName = ProxyServerUser;
            _sc.ProxyPassword = ProxyServerPassword;
            _sc.ProxyAuthenticationScheme = ProxyServerAuthenticationScheme;
            // May be a folder that does not exist when Initialize kept the raw stored path.
            _sc.DatabaseUserDataDirectory = DBUserDataDir;
            _sc.OfflineMode = OfflineMode;

            _sc.BackUpQueries = BackUpQueries;
            _sc.BackUpSegments = BackUpSegments;            
            _sc.BackUpUDVs = BackUpUDVs;

            _dataLayer.SaveSystemConfigurationAsync(_sc);

            // After the copy _sc matches the fields, so Save is disabled and password display is
            // turned off.
            IsSaveSettingsEnabled = false;
            ShowPassword = false;
            CanShowPassword = false;
        }

        /// <summary>
        /// Indicate the changes settings are enabled to Save.
        /// </summary>
        private void UpdateSaveSettings ()
        {
            // Called from every editable setter; it requires _sc to be loaded.
            IsSaveSettingsEnabled = HaveSettingsChanged();
        }

        /// <summary>
        /// Close the view command.
        /// </summary>
        public DelegateCommand CloseCommand
        {
            get
            {
                if (this._closeCommand == null)
                {
                    this._closeCommand = new DelegateCommand(this.Close);
                }

                return this._closeCommand;
            }
        }

        /// <summary>
        /// Called when the close command is executed.
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void Close(object state)
        {
            // Check for changes in the settings, and prompt the user to save them if so
            if (HaveSettingsChanged() && StylesManager.ShowNotification<Window>(null, 61058) == MessageBoxResult.Yes)
            {
                // Save runs only on a Yes answer to notification 61058.
                this.Save(null);
            }

            // The view closes whatever the answer; on any answer other than Yes the edits are
            // dropped, since nothing was copied into _sc.
            CloseView();
        }

        /// <summary>
        /// The Start command.
        /// </summary>
        public DelegateCommand StartCommand
        {
            get
            {
                if (this._startCommand == null)
                {
                    this._startCommand = new DelegateCommand(this.Start);
                }

                return this._startCommand;
            }
        }

        /// <summary>
        /// start the service.
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void Start(object state)
        {
            // Only Stop and Pause/Resume stay enabled while the service runs.
            EnableDisableStartButton = false;
            EnableDisableStopButton = true;
            EnableDisablePauseResumeButton = true;

            // The service is started after the buttons change, and subscribers are told with
            // MSG_PLAY and the data "Start".
            _dataLayer.StartDataUpdateService();

            NotifySubscribers(MessageTypes.MSG_PLAY, "Start");
        }

        /// <summary>
        /// The Pause command.
        /// </summary>
        public DelegateCommand PauseCommand
        {
            get
            {
                if (this._pauseCommand == null)
                {
                    this._pauseCommand = new DelegateCommand(this.PauseResume);
                }

                return this._pauseCommand;
            }
        }

        /// <summary>
        /// Pause/Resume the service.
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void PauseResume(object state)
        {
            // Toggles on _isPaused: from true it pauses ('p', MSG_PAUSE, Resume caption) and sets
            // false; from false it resumes ('r', MSG_PLAY, Pause caption) and sets true.
            string notifyData = string.Empty;
            MessageTypes msgType = MessageTypes.MSG_PAUSE;

            if (_isPaused)
            {
                PauseResumeButtonCaption = LanguageManager.GetLanguageString("KeyResume");
                EnableDisableStartButton = false;
                // Start and Stop are both disabled while paused, so Resume is the only way back.
                EnableDisableStopButton = false;

                // The character argument selects the action: 'p' pauses here and 'r' resumes
                // below.
                _dataLayer.PauseResumeDataUpdateService('p');

                notifyData = "Pause";
                msgType = MessageTypes.MSG_PAUSE;

                _isPaused = false;
            }
            else if (!_isPaused)
            {
                PauseResumeButtonCaption = LanguageManager.GetLanguageString("KeyPause");
                EnableDisableStartButton = false;
                // After a resume only Stop and Pause/Resume are usable again, matching the state
                // after Start.
                EnableDisableStopButton = true;

                _dataLayer.PauseResumeDataUpdateService('r');

                notifyData = "Resume";
                msgType = MessageTypes.MSG_PLAY;

                _isPaused = true;
            }

            // Both branches end with a single notification carrying the chosen message type and
            // text.
            NotifySubscribers(msgType, notifyData);
        }

        /// <summary>
        /// The Stop command.
        /// </summary>
        public DelegateCommand StopCommand
        {
            get
            {
                if (this._stopCommand == null)
                {
                    this._stopCommand = new DelegateCommand(this.Stop);
                }

                return this._stopCommand;
            }
        }

        /// <summary>
        /// Stop the service.
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void Stop(object state)
        {
            // After a stop only Start stays usable.
            EnableDisableStartButton = true;
            EnableDisableStopButton = false;
            EnableDisablePauseResumeButton = false;

            _dataLayer.StopDataUpdateService();

            // Subscribers receive MSG_STOP with the data "Stop".
            NotifySubscribers(MessageTypes.MSG_STOP, "Stop");
        }

        /// <summary>
        /// The Configurate proxy mode command.
        /// </summary>
        public DelegateCommand ProxyConfigModeCommand
        {
            get
            {
                if (this._proxyConfigModeCommand == null)
                {
                    this._proxyConfigModeCommand = new DelegateCommand(this.ConfigProxy);
                }

                return this._proxyConfigModeCommand;
            }
        }

        /// <summary>
        /// The config proxy method.
        /// </summary>
        /// <param name="state">Not in use.</param>
        public void ConfigProxy(object state)
        {
            // The argument is ignored; the mode itself changes through the
            // SystemSettingsProxyConfigMode binding, and this only recomputes field enablement.
            ControlState();
        }

        /// <summary>
        /// Control state.
        /// </summary>
        private void ControlState()
        {
            // The mode sets all five proxy field flags, and the scheme check that follows always
            // decides the user name and password flags last.
            switch (SystemSettingsProxyConfigMode)
            {
                case ProxyConfigMode.NONE:
                    IsUserNameEnabled = false;
                    IsPasswordEnabled = false;
                    IsAuthenticationEnabled = false;
                    IsAddressEnabled = false;
                    IsPortEnabled = false;
                    break;
                case ProxyConfigMode.AUTO:
                    IsUserNameEnabled = true;
                    IsPasswordEnabled = true;
                    IsAuthenticationEnabled = true;
                    IsAddressEnabled = false;
                    IsPortEnabled = false;
                    break;
                case ProxyConfigMode.MANUAL:
                    IsUserNameEnabled = true;
                    IsPasswordEnabled = true;
                    IsAuthenticationEnabled = true;
                    IsAddressEnabled = true;
                    IsPortEnabled = true;
                    break;
            }

            // Example: mode NONE with a non-ANONYMOUS scheme ends with user name and password
            // enabled and address, port and authentication disabled.
            if (ProxyServerAuthenticationScheme == AuthenticationScheme.ANONYMOUS)
            {
                IsUserNameEnabled = false;
                IsPasswordEnabled = false;
            }
            else
            {
                IsUserNameEnabled = true;
                IsPasswordEnabled = true;
            }
        }

        /// <summary>
        /// The stored type is the open-jaw automatic one and the screen still shows AUTO: saving keeps
        /// that type and its host and port.
        /// </summary>
        private bool KeepsOpenJawProxy => _sc.ProxyType == ProxyType.AUTOMATIC_OPEN_JAW_ONLY && SystemSettingsProxyConfigMode == ProxyConfigMode.AUTO;

        /// <summary>
        /// Set Proxy config type.
        /// </summary>
        /// <param name="pUIToService">To and from service data.</param>
        private void SetProxyConfigType(bool pUIToService = false)
        {
            // true copies the screen mode into _sc.ProxyType for saving; false loads the screen
            // mode from the stored type.
            if (pUIToService)
            {
                if (!KeepsOpenJawProxy)
                {
                    // ConvertToProxyType never returns AUTOMATIC_OPEN_JAW_ONLY, so this line
                    // replaces an open-jaw type only when the mode has moved away from AUTO.
                    _sc.ProxyType = ConvertToProxyType(this.SystemSettingsProxyConfigMode);
                }
            }
            else
            {
                // AUTOMATIC_OPEN_JAW_ONLY also maps to AUTO; saving keeps the stored type while
                // the mode stays AUTO.
                SystemSettingsProxyConfigMode = ConvertToProxyConfigMode(_sc.ProxyType);
            }
        }

        /// <summary>
        /// Conver to proxy type.
        /// </summary>
        /// <param name="proxyMode">Proxy mode.</param>
        /// <returns>EVVOTIA.V5.Shared.Model.Proxy.ProxyType</returns>
        private static ProxyType ConvertToProxyType(ProxyConfigMode proxyMode)
        {
            switch (proxyMode)
            {
                case ProxyConfigMode.AUTO:
                    return ProxyType.AUTOMATIC;

                case ProxyConfigMode.MANUAL:
                    return ProxyType.MANUAL;

                // NONE and any mode without its own case are stored as ProxyType.NONE.
                default:
                    return ProxyType.NONE;
            }
        }

        /// <summary>
        /// Convert to Proxy mode.
        /// </summary>
        /// <param name="proxyType">Proxy type.</param>
        /// <returns>ProxyConfigMode</returns>
        private static ProxyConfigMode ConvertToProxyConfigMode(ProxyType proxyType)
        {
            switch (proxyType)
            {
                case ProxyType.AUTOMATIC:
                // Both automatic types show as AUTO, which is what lets KeepsOpenJawProxy tell
                // them apart only through the stored type.
                case ProxyType.AUTOMATIC_OPEN_JAW_ONLY:
                    return ProxyConfigMode.AUTO;

                case ProxyType.MANUAL:
                    return ProxyConfigMode.MANUAL;

                default:
                    return ProxyConfigMode.NONE;
            }
        }

        /// <summary>
        /// Restore action button state.
        /// </summary>
        private void RestoreActionButtonState()
        {
            // Reads the live service state so the buttons match the service rather than the stored
            // ServiceEnabled flag.
            var serviceStatus = _dataLayer.GetServiceStatus();

            if (serviceStatus.State == DataUpdateServiceState.PAUSED)
            {
                PauseResumeButtonCaption = LanguageManager.GetLanguageString("KeyResume");

                // Paused maps to _isPaused false, so the next Pause/Resume press resumes.
                _isPaused = false;
                EnableDisableStartButton = false;
                EnableDisableStopButton = false;
            }
            else if (serviceStatus.State == DataUpdateServiceState.STOPPED)
            {
                EnableDisableStartButton = true;
                EnableDisableStopButton = false;
                EnableDisablePauseResumeButton = false;
            }

            // A state other than PAUSED, STOPPED or RUNNING leaves the buttons as preset in
            // Initialize.
            if (serviceStatus.State == DataUpdateServiceState.RUNNING)
            {
                EnableDisableStartButton = false;
                EnableDisableStopButton = true;
                EnableDisablePauseResumeButton = true;

                PauseResumeButtonCaption = LanguageManager.GetLanguageString("KeyPause");
                _isPaused = true;
            }

        }

        /// <summary>
        /// Notify subscribes.
        /// </summary>
        /// <param name="messageType">Message type.</param>
        /// <param name="data">Data.</param>
        private void NotifySubscribers(MessageTypes messageType, object data)
        {
            App.Logger.Info("Entering NotifySubscribers()...with message = " + messageType);

            // Starts as a not-registered result, so a throwing NotifyColleagues also produces the
            // not-registered warning below.
            NotificationResult Result = NotificationResult.ListenerNotRegisteredException;

            try
            {
                // The messenger is reached through the parent passed to the constructor.
                Result = _parent.Controller.Messenger.NotifyColleagues(messageType, data);
            }
            catch (Exception ex)
            {
                App.Logger.Warn("Failed to notify. ", ex);
            }


            // Only incompatible-type and not-registered results are logged; failures are logged,
            // never thrown to the caller.
            if (Result == NotificationResult.IncompatibleTypesException || Result == NotificationResult.ListenerNotRegisteredException)
            {
                App.Logger.Warn(messageType.ToString() + " not registered");
            }

            App.Logger.Info("Exiting NotifySubscribers()...");
        }

        /// <summary>
        /// Have settings changed.
        /// </summary>
        /// <returns>Settings changed value.</returns>
        private bool HaveSettingsChanged()
        {
            // True when any field differs from _sc; for each pair the loaded value is compared
            // with the screen value.
            return !(_sc.RemoteServerUserName == EVVOTIAServerUser &&
                     _sc.RemoteServerPassword == EVVOTIAServerPassword &&
                     (_sc.ProxyType == ConvertToProxyType(SystemSettingsProxyConfigMode) || KeepsOpenJawProxy) &&
                     (KeepsOpenJawProxy ||
                      (_sc.ProxyHost == ProxyServerAddress &&
                       _sc.ProxyPort == ((string.IsNullOrEmpty(ProxyServerPort)) ? 0 : int.Parse(ProxyServerPort)))) &&
                     _sc.ProxyUserName == ProxyServerUser &&
                     _sc.ProxyPassword == ProxyServerPassword &&
                     _sc.ProxyAuthenticationScheme == ProxyServerAuthenticationScheme &&
                     ((_sc.DatabaseUserDataDirectory == DBUserDataDir) || !Directory.Exists(DBUserDataDir)) &&
                     _sc.OfflineMode == OfflineMode &&
                     _sc.BackUpQueries == BackUpQueries &&
                     _sc.BackUpSegments == BackUpSegments &&
                     _sc.BackUpUDVs == BackUpUDVs
                     );
        }
        #endregion Commands

        /// <summary>
        /// Install Licence Command
        /// </summary>
        public DelegateCommand InstallLicenceCommand
        {
            get
            {
                if (this._installLicenceCommand == null)
                {
                    this._installLicenceCommand = new DelegateCommand(this.InstallLicence);
                }
                return this._installLicenceCommand;
            }
        }
        /// <summary>
        /// Install licence Command Handler: uploads the licence file when the service cannot reach it, then installs it.
        /// </summary>
        /// <param name="state">Not used</param>
        public void InstallLicence(object state)
        {
            // Only the first chosen file is used; an empty result means the dialog was cancelled
            // and nothing happens.
            string[] temp = UtiHelper.FileExplorer.ChooseFile(LanguageManager.GetLanguageString("KeyOpenLicenceFile"), string.Format("{0}|*.enc", LanguageManager.GetLanguageString("KeyLicenceFiles")));
            if (temp.Length > 0)
            {
                var notificationManager = DependencyFactory.Resolve<EVVOTIA.V5.Shared.Messaging.Interface.INotificationManager>();
                var infoMsg = notificationManager.GetNotificationText(61039, EVVOTIA.V5.Shared.UI.Styles.UISettings.ISOLanguage);
                // The waiting dialog stays up until the install continuation below closes it.
                WaitingDialogHandler.DisplaySimpleMessage(WaitingDialogOptions.GetForSimpleWaiting(null, infoMsg));
                var licenceFullPath = temp[0];
                // The file is uploaded as BASE_LICENSE only when the service cannot reach the
                // chosen path; the upload callback just logs the file and whether it succeeded.
                if (!_dataLayer.CanTheServiceReachThisPath(licenceFullPath))
                {
                    _dataLayer.UploadFile(FileType.BASE_LICENSE, licenceFullPath, null, (f, r) =>
                    {
                        App.Logger.InfoFormat("Licence file {0} upload {1}", f, r ? "succeeded" : "failed");
                    });
                }

                // The continuation runs on the synchronization context captured here, so this
                // handler must be called from the UI thread for the dialog calls to be made there.
                _dataLayer.InstallLicenceAsync(licenceFullPath).ContinueWith(task =>
                {
                    WaitingDialogHandler.Close();
                    if (task.IsCompleted)
                    {
                        // Only a returned result marked invalid shows a notification, using the
                        // result's message code and information.
                        if (task.Result != null && !task.Result.IsValid)
                        {
                            StylesManager.ShowNotification<Window>(null, task.Result.MessageCode, task.Result.MessageInformation.ToArray());
                        }
                    }
                }, System.Threading.CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }


        /// <summary>
        /// Show DB UserData Folder location Command
        /// </summary>
        public DelegateCommand OpenDBUserDataFolderLocCommand
        {
            get
            {
                if (this._openDBUserDataFolderLocCommand == null)
                {
                    this._openDBUserDataFolderLocCommand = new DelegateCommand(this.OpenDBUserDataFolder);
                }
                return this._openDBUserDataFolderLocCommand;
            }
        }
        /// <summary>
        /// Handles the Show DB UserData Folder location Command
        /// </summary>
        /// <param name="state">Not used</param>
        public void OpenDBUserDataFolder(object state)
        {
            // Uses the field directly, so it opens whatever path is held, including one kept from
            // Initialize's catch.
            System.Diagnostics.Process.Start(_dbUserDataDir);
        }

        /// <summary>
        /// True only after DBUserDataDir accepted an existing folder; set false when a path is
        /// rejected.
        /// </summary>
        public bool IsShowEnabled
        {
            get
            {
                return _isShowEnabled;
            }
            set
            {
                _isShowEnabled = value;
                RaisePropertyChanged("IsShowEnabled");
            }
        }

        /// <summary>
        /// Set only in Initialize: true when a user data folder path is configured, even if that
        /// folder does not exist.
        /// </summary>
        public bool IsUserDataEnabled
        {
            get
            {
                return _isUserDataEnabled;
            }
            set
            {
                _isUserDataEnabled = value;
                RaisePropertyChanged("IsUserDataEnabled");
            }
        }

        /// <summary>
        /// Change DB UserData Folder location Command
        /// </summary>
        public DelegateCommand ChangeDBUserDataFolderCommand
        {
            get
            {
                if (this._changeDBUserDataFolderCommand == null)
                {
                    this._changeDBUserDataFolderCommand = new DelegateCommand(this.ChangeDBUserDataFolder);
                }
                return this._changeDBUserDataFolderCommand;
            }
        }
        /// <summary>
        /// Handles the Change change DB UserData Folder location Command
        /// </summary>
        /// <param name="state">Not used</param>
        public void ChangeDBUserDataFolder(object state)
        {
            // The chosen folder goes through the validating setter, which throws when it does not
            // exist.
            DBUserDataDir = ChangeFolder(_dbUserDataDir);
        }

        /// <summary>
        /// Returns the picked folder, or currentFolder when the dialog returns null or empty.
        /// </summary>
        private string ChangeFolder(string currentFolder = "")
        {
            string result = UtiHelper.FileExplorer.ChooseFolder(LanguageManager.GetLanguageString("KeyChooseAFolder"), currentFolder);
            if (string.IsNullOrEmpty(result))
            {
                // Cancelling keeps the current folder, which the setter then checks again.
                return currentFolder;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Computed on each read from _sc with no change notification; an empty RemoteStatusPath
        /// gives an empty string.
        /// </summary>
        public string duServiceTooltip
        {
            get
            {
                if (!string.IsNullOrEmpty(_sc.RemoteStatusPath))
                {
                    // Return the Status URL without the /status part
                    Uri statusUrl = new Uri(_sc.RemoteStatusPath);
                    // Keeps only scheme, host and port, dropping the path and query; new Uri
                    // throws for a string that is not an absolute URI.
                    var url = statusUrl.GetLeftPart(UriPartial.Authority);
                    return url;
                }
                return string.Empty;
            }
        }
    }
}
