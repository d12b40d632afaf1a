/*
 * Drives the main data-update screen. It exposes the database list, the selected database and the
 * commands bound by the window, and turns service status messages into the status bar text and
 * icon. Construction resolves the controller, notification and licence services, and Initialize
 * subscribes the message handlers. The LoadData command then runs PostInitialize, which resolves
 * the data layer service and reads system settings, before the database list is loaded. Most
 * commands first check the channel or the service state, then delegate to the selected
 * DatabaseViewModel and recompute the start, stop and manual-action button flags. UpdateStatus may
 * be reached off the UI thread, so it marshals its property writes onto the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.Messaging.Interface;
using EVVOTIA.V5.Shared.Messaging.MessageCodes;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using log4net;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// Owner of main screen for the application
    /// </summary>
    public class MainViewModel : ObservableObject, ISearchProperty
    {
        /// <summary>
        /// Gives callers access to the controller resolved in the constructor, including its
        /// messenger.
        /// </summary>
        public IDataUpdateController Controller { get { return _controller; } }

        #region Constructor
        /// <summary>
        /// Resolves services from the dependency factory and reads DatabaseOutOfDateDays from the
        /// user settings, using 43 when the setting is absent. _dataLayerService is not resolved
        /// here but in PostInitialize, so members that use it rely on LoadData having run first.
        /// </summary>
        public MainViewModel(bool showSystemSettings = false)
        {
            _controller = DependencyFactory.Resolve<IDataUpdateController>();
            _notificationManager = DependencyFactory.Resolve<INotificationManager>();
            _licenceManager = DependencyFactory.Resolve<ILicenceManager>();
            _showSystemSettings = showSystemSettings;
            // The handler view model receives this instance and owns the DBUpdateList that
            // Databases exposes and UpdateStatus counts.
            vmDBUpdatesSchedules = new DatabaseHandlerViewModel(this);
            EVVOTIASettings = new EVVOTIASettingsProvider();
            DatabaseOutOfDateDays = EVVOTIASettings.Query<int>(SourceSettings.User, "User", "DatabaseOutOfDateDays", 43);

            // Assigns the three search delegates so they are non-null from construction on.
            InitializeSearchActions();
        }

        /// <summary>
        /// Subscribes to the controller messenger; HandleSystemStatusChange serves both the
        /// channel-state and the system-status message types. Messages sent before this call are
        /// not caught by these handlers.
        /// </summary>
        public void Initialize()
        {
            _controller.Messenger.Register(MessageTypes.RETRIEVE_DATABASE_UPDATES_LIST_COMPLETED, new Action<Message>(HandleMainGridErrorMsg));
            _controller.Messenger.Register(MessageTypes.CHANNEL_STATE_CHANGED, new Action<Message>(HandleSystemStatusChange));
            _controller.Messenger.Register(MessageTypes.MSG_SYSTEMSTATUSCHANGE, new Action<Message>(HandleSystemStatusChange));
        }
        #endregion

        /// <summary>
        /// Runs at the start of LoadInitialData. When the channel is down it shows the disconnected
        /// status and returns early, leaving _sc null; the SelectedDB setter checks for that before
        /// reading the user data directory.
        /// </summary>
        public void PostInitialize()
        {
            // The handler is initialized before the channel check, so it is set up even when the
            // service cannot be reached.
            vmDBUpdatesSchedules.Initialize();

            _dataLayerService = DependencyFactory.Resolve<IDataLayerService>();
            if (!_dataLayerService.IsChannelStateOK())
            {
                UpdateStatus($"{LanguageManager.GetLanguageString("KeyDUDisconnected")}", isDisconnected: true);
                return;
            }

            _sc = _dataLayerService.GetSystemSettings();
            // A null directory setting skips creation, and a failure to create the folder is
            // logged without stopping the load.
            if (null != _sc.DatabaseUserDataDirectory && !Directory.Exists(_sc.DatabaseUserDataDirectory))
            {
                try
                {
                    Directory.CreateDirectory(_sc.DatabaseUserDataDirectory);
                }
                catch (Exception e)
                {
                    _Log.ErrorFormat("Unable to create Database User Data directory {0}. ", _sc.DatabaseUserDataDirectory, e);
                }
            }


        }

        #region Properties
        /// <summary>
        /// Starts true; becomes false when a database list message carries a payload, or after the
        /// system settings dialog is opened at start-up.
        /// </summary>
        public bool IsInitialising
        {
            get => _isInitialising; set
            {
                _isInitialising = value;
                RaisePropertyChanged(nameof(IsInitialising));
            }
        }

        /// <summary>
        /// Names of the properties the search matches against; a new list is built on every read.
        /// </summary>
        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<string>() { "InstallMode", "Priority", "Country", "Description", "DatabaseType", "DBCode" };
            }
        }

        /// <summary>
        /// Returns the handler's live collection, so raising a change for Databases makes bindings
        /// re-read the same list.
        /// </summary>
        public ObservableCollection<DatabaseViewModel> Databases
        {
            get
            {
                return vmDBUpdatesSchedules.DBUpdateList;
            }
        }

        /// <summary>
        /// These three delegates are assigned in InitializeSearchActions and work through the
        /// SelectedDB setter.
        /// </summary>
        public Action NullifySelectedDB { get; set; }
        public Action RecordSelectedDB { get; set; }

        public Action ResetSelectedDB { get; set; }

        /// <summary>
        /// Most of the setter's work runs only when the new DBCode differs from previousDBCode.
        /// Trace of ResetSelectedDB: assigning null raises the change and returns at the null check
        /// without touching previousDBCode; assigning the same database again then matches
        /// previousDBCode and returns right after notifying, so UDV names, dialog data and button
        /// states are not refreshed.
        /// </summary>
        public DatabaseViewModel SelectedDB
        {
            get { return _selectedDB; }
            set
            {
                // Get db config files names if the selected database has changed
                if (value != null && value.DBCode != previousDBCode)
                {
                    value.GetUDVNames();
                }

                // Clear dialogs data if the selected database has changed
                if (value != null && value.DBCode != previousDBCode && value.UserDataManagerViewModel != null)
                {
                    // Dialog data is cleared only for a dialog that is not running, so an export
                    // or delete in progress keeps its queries, segments and UDVs.
                    if (value.UserDataManagerViewModel.ExportViewModel != null && !value.UserDataManagerViewModel.ExportViewModel.IsRunning)
                    {
                        value.UserDataManagerViewModel.ExportViewModel.Queries = null;
                        value.UserDataManagerViewModel.ExportViewModel.Segments = null;
                        value.UserDataManagerViewModel.ExportViewModel.UDVs = null;
                    }

                    if (value.UserDataManagerViewModel.DeleteViewModel != null && !value.UserDataManagerViewModel.DeleteViewModel.IsRunning)
                    {
                        value.UserDataManagerViewModel.DeleteViewModel.Queries = null;
                        value.UserDataManagerViewModel.DeleteViewModel.Segments = null;
                        value.UserDataManagerViewModel.DeleteViewModel.UDVs = null;
                    }
                }

                _selectedDB = value;
                RaisePropertyChanged(nameof(SelectedDB));
                // A null selection stops here and leaves previousDBCode and _previouslySelectedDB
                // as they were.
                if (_selectedDB == null) return;

                if (previousDBCode == _selectedDB.DBCode) return;

                // The import folder carries over from the previous selection. Only when there is
                // no previous selection and the folder is empty does it take the user data
                // directory from system settings, which is available only after PostInitialize
                // reached a working channel.
                if (_previouslySelectedDB != null)
                {
                    _selectedDB.ImportInitialDirectory = _previouslySelectedDB.ImportInitialDirectory;
                }
                else if (_selectedDB.ImportInitialDirectory == "" && _sc != null)
                {
                    _selectedDB.ImportInitialDirectory = _sc.DatabaseUserDataDirectory;
                }

                // Button states are recomputed from the new selection's run state, update
                // availability and installation.
                SetStartStopButtonStatus();
                PropertiesButtonIsEnabled = true;
                SetManualActionButtonState();

                //Handle IsSelected
                if (_previouslySelectedDB != null)
                    _previouslySelectedDB.IsSelected = false;

                _selectedDB.IsSelected = true;

                // Load quick updates
                if (_initialized)
                {
                    // Until LoadInitialData has set _initialized, selections do not load quick
                    // updates here.
                    _selectedDB.LoadQuickUpdates();
                }

                // Recorded last so the comparisons above use the earlier selection.
                previousDBCode = _selectedDB.DBCode;
                _previouslySelectedDB = _selectedDB;
            }
        }

        public bool ShowInstruction
        {
            get { return _showInstruction; }
            set
            {
                _showInstruction = value;
                RaisePropertyChanged(nameof(ShowInstruction));
            }
        }

        public bool StartButtonIsEnabled
        {
            get { return _startButtonIsEnabled; }
            set { _startButtonIsEnabled = value; RaisePropertyChanged(nameof(StartButtonIsEnabled)); }
        }

        public bool StopButtonIsEnabled
        {
            get { return _stopButtonIsEnabled; }
            set { _stopButtonIsEnabled = value; RaisePropertyChanged(nameof(StopButtonIsEnabled)); }
        }

        public bool PropertiesButtonIsEnabled
        {
            get { return _propertiesButtonIsEnabled; }
            set { _propertiesButtonIsEnabled = value; RaisePropertyChanged(nameof(PropertiesButtonIsEnabled)); }
        }

        public bool ManualInstallButtonIsEnabled
        {
            get { return _manualInstallButtonIsEnabled; }
            set { _manualInstallButtonIsEnabled = value; RaisePropertyChanged(nameof(ManualInstallButtonIsEnabled)); }
        }

        public bool ManualActionButtonIsEnabled
        {
            get { return _manualActionButtonIsEnabled; }
            set { _manualActionButtonIsEnabled = value; RaisePropertyChanged(nameof(ManualActionButtonIsEnabled)); }
        }

        /// <summary>
        /// Each command is created on first read and then reused, so bindings keep one instance.
        /// </summary>
        public DelegateCommand DBPropertiesCommand
        {
            get
            {
                if (_dbPropertiesCommand == null) { _dbPropertiesCommand = new DelegateCommand(ShowDBEditableProperties); }
                return _dbPropertiesCommand;
            }
        }

        #endregion

        /// <summary>
        /// Refuses with a notification when the channel is down, and does nothing while the service
        /// is downloading or installing; with no selection nothing happens.
        /// </summary>
        private void ShowDBEditableProperties(object record)
        {
            if (!_dataLayerService.IsChannelStateOK())
            {
                StylesManager.ShowNotification(owner: null, code: NotificationCodes.ConnectionEstablishmentFailure);
                return;
            }
            if (!CheckServiceStatus())
                return;
            if (_selectedDB != null)
            {
                _selectedDB.ShowDBEditableProperties(record);

            }

            
        }

        public DelegateCommand ManualInstall_DatabaseCommand
        {
            get
            {
                if (_manualInstall_DatabaseCommand == null) { _manualInstall_DatabaseCommand = new DelegateCommand(ManualInstall_Database); }
                return _manualInstall_DatabaseCommand;
            }
        }

        public DelegateCommand ManualInstall_QuickUpdateCommand
        {
            get
            {
                if (_manualInstall_QuickUpdateCommand == null) { _manualInstall_QuickUpdateCommand = new DelegateCommand(ManualInstall_QuickUpdate); }
                return _manualInstall_QuickUpdateCommand;
            }
        }

        public DelegateCommand Premark_DatabaseCommand
        {
            get
            {
                if (_premark_DatabaseCommand == null) { _premark_DatabaseCommand = new DelegateCommand(Manual_DatabasePremark); }
                return _premark_DatabaseCommand;
            }
        }

        private void ManualInstall_Database(object obj)
        {
            // Ignored when nothing is selected or the selected database is already running.
            if (SelectedDB == null || SelectedDB.DBCurrentState == DatabaseViewModel.DBState.RUNNING) return;

            string folder = null;
            List<string> files;
            // Re-prompts for a folder, starting from the last one chosen, until its files
            // validate; cancelling, which gives a null or empty folder, leaves without starting
            // anything.
            while (true)
            {
                folder = FileExplorer.ChooseFolder(LanguageManager.GetLanguageString("KeyManualDatabaseInstallChoose"), folder);
                if (string.IsNullOrEmpty(folder))
                {
                    return;
                }

                files = SelectedDB.GetDatabaseFiles(folder);
                if (SelectedDB.ValidateDatabaseFiles(files)) break;
                StylesManager.ShowNotification(owner: null, code: NotificationCodes.InvalidInstallationFiles);
            }

            // Picks one representative path: the first file named like the configuration file or
            // having the .DBS extension, both compared case-insensitively. Whether the service can
            // reach that path decides between a direct install and an upload.
            string containsPath = files.FirstOrDefault(f => Path.GetFileName(f).Equals("JATODATA.CFG", StringComparison.OrdinalIgnoreCase)
                || Path.GetExtension(f).Equals(".DBS", StringComparison.OrdinalIgnoreCase));
            bool uploadFiles = !_dataLayerService.CanTheServiceReachThisPath(containsPath);
            if (uploadFiles)
            {
                // The files are uploaded first and the install starts in the continuation, which
                // runs once the upload task ends, whether it succeeded or not.
                SelectedDB.UploadToServer(files, FileType.FullInstallFiles).ContinueWith(t =>
                {
                    SelectedDB.StartManualDatabaseInstall(folder, uploadFiles);
                });
            }
            else
            {
                SelectedDB.StartManualDatabaseInstall(folder, uploadFiles);
            }

            // These refreshes run immediately, so in the upload case they run before the install
            // has started.
            SetStartStopButtonStatus();
            SetManualActionButtonState();
        }

        private void ManualInstall_QuickUpdate(object obj)
        {
            // Quick updates need an installed database that is not running.
            if (SelectedDB == null || !SelectedDB.IsInstalled || SelectedDB.DBCurrentState == DatabaseViewModel.DBState.RUNNING) return;
            // Volume databases and specification databases are offered different file patterns in
            // the chooser.
            string filter = _selectedDB.IsVolumeDB ? $"{LanguageManager.GetLanguageString("KeyVolumes")}|*.vs??;*.vr??;*.is??;*.ir??;*.ms??;*.mr??;*.xs??;*.xr??" :
                $"{LanguageManager.GetLanguageString("KeySpecifications")}|*.tf??";

            string[] files = FileExplorer.ChooseFile(LanguageManager.GetLanguageString("KeyManualQUInstallChoose"), filter, "", true);
            if (files.Any())
            {
                // Only the first chosen file is tested for reachability, and the answer applies to
                // the whole set.
                bool uploadFiles = !_dataLayerService.CanTheServiceReachThisPath(files.FirstOrDefault());
                if (uploadFiles)
                {
                    SelectedDB.UploadToServer(files, FileType.UpdateInstallFiles).ContinueWith(t =>
                     {
                         SelectedDB.StartManualQuickUpdateInstall(files.ToList(), uploadFiles);
                     });
                }
                else
                {
                    SelectedDB.StartManualQuickUpdateInstall(files.ToList(), uploadFiles);
                }

                SetStartStopButtonStatus();
                SetManualActionButtonState();
            }
        }

        private void Manual_DatabasePremark(object record)
        {
            // Premarking needs an installed database that is not running; otherwise the command
            // does nothing.
            if (SelectedDB != null && SelectedDB.IsInstalled && SelectedDB.DBCurrentState != DatabaseViewModel.DBState.RUNNING)
            {
                SelectedDB.StartManualDatabasePremark();
                SetStartStopButtonStatus();
                SetManualActionButtonState();
            }
        }

        public DelegateCommand SystemSettingsCommand
        {
            get
            {
                if (_systemSettingsCommand == null) { _systemSettingsCommand = new DelegateCommand(ShowSystemSettings); }
                return _systemSettingsCommand;
            }

        }

        private void ShowSystemSettings(object record)
        {
            // Refuses with a notification when the channel is down; the service state is not
            // checked here.
            if (!_dataLayerService.IsChannelStateOK())
            {
                StylesManager.ShowNotification(owner: null, code: NotificationCodes.ConnectionEstablishmentFailure);
                return;
            }

            // A new SystemSettingsViewModel is built on each open, and its window is looked up as
            // an application resource keyed by the view model's type.
            _systemSettingsVM = new SystemSettingsViewModel(this);
            var resource = Application.Current.TryFindResource(_systemSettingsVM.GetType());
            Window form = resource as Window;
            StylesManager.Show(form, _systemSettingsVM, true);
        }

        public DelegateCommand AboutCommand
        {
            get
            {
                if (_AboutCommand == null) { _AboutCommand = new DelegateCommand(ShowAbout); }
                return _AboutCommand;
            }

        }

        private void ShowAbout(object record)
        {
            _AboutVM = new AboutViewModel();
            var resource = Application.Current.TryFindResource(_AboutVM.GetType());
            // The About window is shown only when the resource found for its view model type is a
            // Window.
            if (resource is Window)
            {
                Window form = resource as Window;

                StylesManager.Show(form, _AboutVM, true);
            }
        }

        public ICommand SystemDiagCommand
        {
            get
            {
                // Uses CanRunSystemDiag as the can-execute check, so the command is disabled while
                // the diagnostic executable is missing.
                if (_SystemDiagCommand == null) { _SystemDiagCommand = new RelayCommand(this.RunSystemDiag, this.CanRunSystemDiag); }
                return _SystemDiagCommand;
            }

        }
        /// <summary>
        /// Checks whether the Diagnostic tool exe is present
        /// </summary>
        /// <returns></returns>
        private bool CanRunSystemDiag()
        {
            // The path is built from the expanded %COMMONPROGRAMFILES(x86)% folder and must stay
            // identical to the one RunSystemDiag launches.
            string appDataPath = Environment.ExpandEnvironmentVariables(@"%COMMONPROGRAMFILES(x86)%") + @"\EVVOTIA\V5 Monitor\EVVOTIA.V5.DiagnosticTool.UI.exe";
            return File.Exists(appDataPath);
        }



        private void RunSystemDiag()
        {
            try
            {
                // Determine the file path of the Diagnostic tool exe
                string appDataPath = Environment.ExpandEnvironmentVariables(@"%COMMONPROGRAMFILES(x86)%") + @"\EVVOTIA\V5 Monitor\EVVOTIA.V5.DiagnosticTool.UI.exe";

                // A failed launch is logged and reported to the user through a notification.
                Process.Start(appDataPath);

            }
            catch (Exception e)
            {
                _Log.Error("Failed to run system diagnostic. " + e.Message, e);
                StylesManager.ShowNotification(owner: null, code: NotificationCodes.ErrorRunningSysDiagnostics);
            }
        }

        public DelegateCommand ConsultDUUserManualCommand
        {
            get
            {
                if (_consultDUUserManualCommand == null) { _consultDUUserManualCommand = new DelegateCommand(OpenDUUserManualCommand); }
                return _consultDUUserManualCommand;
            }
        }
        private void OpenDUUserManualCommand(object record)
        {
            // Opens the tutorial identified by a language key and the main window's type name.
            StylesManager.ShowTutorial(null, "KeyJATOV5DataUpdate", "EVVOTIA.V5.DataUpdate.UI.MainWindow", true);
        }
        public DelegateCommand SearchKnowledgeCommand
        {
            get
            {
                if (_searchKnowledgeCommand == null) { _searchKnowledgeCommand = new DelegateCommand(OpenSearchKnowledgeArticle); }
                return _searchKnowledgeCommand;
            }
        }

        private void OpenSearchKnowledgeArticle(object record)
        {
            try
            {
                // The URL comes from the application settings with a built-in default, and is
                // opened by Process.Start only if ProxyHelper.ValidateURL accepts it. Invalid URLs
                // and launch failures are only logged; the user sees no notification.
                string url = EVVOTIASettings.Query<string>(SourceSettings.Application, "EVVOTIA Support", "SupportURL", "https://support.vendor.example/");
                if (ProxyHelper.ValidateURL(url))
                {
                    Process.Start(url);
                }
                else
                {
                    _Log.ErrorFormat("Invalid EVVOTIA Support URL {0}. ", url);
                }
            }
            catch (Exception e)
            {
                _Log.Error("Failed to Search for a Knowledge Article. " + e.Message, e);
            }
        }

        public DelegateCommand OpenSupportCaseCommand
        {
            get
            {
                if (_openSupportCaseCommand == null) { _openSupportCaseCommand = new DelegateCommand(OpenSupportCase); }
                return _openSupportCaseCommand;
            }
        }

        private void OpenSupportCase(object record)
        {
            try
            {
                // Same flow as the knowledge search, reading the create-case URL setting instead.
                string url = EVVOTIASettings.Query<string>(SourceSettings.Application, "EVVOTIA Support", "CreateCaseURL", "https://support.vendor.example/en-US/support/create-case/");
                if (ProxyHelper.ValidateURL(url))
                {
                    Process.Start(url);
                }
                else
                {
                    _Log.ErrorFormat("Invalid EVVOTIA Support Create Case URL {0}. ", url);
                }
            }
            catch (Exception e)
            {
                _Log.Error("Failed to Open a Support Case. " + e.Message, e);
            }
        }

        public DelegateCommand DBPlayCommand
        {
            get
            {
                if (_dbPlayCommand == null) { _dbPlayCommand = new DelegateCommand(DBPlay); }
                return _dbPlayCommand;
            }

        }

        private void DBPlay(object record)
        {
            // Blocked while the service is downloading or installing; the button flags are
            // recomputed after Play.
            if (!CheckServiceStatus())
                return;
            if (_selectedDB == null) return;
            _selectedDB.Play();
            SetStartStopButtonStatus();
        }

        public DelegateCommand DBStopCommand
        {
            get
            {
                if (_dbStopCommand == null) { _dbStopCommand = new DelegateCommand(DBStop); }
                return _dbStopCommand;
            }

        }

        private void DBStop(object record)
        {
            if (!CheckServiceStatus())
                return;
            if (_selectedDB != null)
            {
                // Stop is sent only for a running database or one in continuous install mode;
                // otherwise only the buttons are refreshed.
                if (_selectedDB.DBCurrentState == DatabaseViewModel.DBState.RUNNING || _selectedDB.InstallMode == ScheduleMode.CONTINUOUS)
                {
                    _selectedDB.Stop();
                }
                SetStartStopButtonStatus();
            }
        }


        public DelegateCommand DBUninstallCommand
        {
            get
            {
                if (_dbUninstallCommand == null) { _dbUninstallCommand = new DelegateCommand(DBUninstall); }
                return _dbUninstallCommand;
            }

        }

        private void DBUninstall(object record)
        {
            if (!CheckServiceStatus())
                return;

            // Uninstalling needs an installed selection.
            if (_selectedDB == null || !_selectedDB.IsInstalled) return;

            _uninstallDatabaseVM = new UninstallDatabaseViewModel(this);
            var resource = Application.Current.TryFindResource(_uninstallDatabaseVM.GetType());

            if (resource != null && resource is Window)
            {
                Window form = resource as Window;
                StylesManager.Show(form, _uninstallDatabaseVM, true);
                // The dialog's Uninstall flag is read as soon as Show returns, so the user's
                // choice must already be recorded by then; the backup checkbox is passed to
                // Uninstall, and both empty-state messages are switched on.
                if (!_uninstallDatabaseVM.Uninstall) return;

                _selectedDB.Uninstall(_uninstallDatabaseVM.BackUpIsChecked);
                _selectedDB.ShowNoDBInstalledMessage = true;
                _selectedDB.ShowNoDBUpdatesMessage = true;
            }
        }

        /// <summary>
        /// These four setters raise a change only when the value differs, so repeated UpdateStatus
        /// calls with the same text do not re-notify.
        /// </summary>
        public string SystemStatus { get => _systemStatus; private set { if (value != _systemStatus) { _systemStatus = value; RaisePropertyChanged(nameof(SystemStatus)); } } }

        public string SystemStatusIcon { get => _systemStatusIcon; private set { if (value != _systemStatusIcon) { _systemStatusIcon = value; RaisePropertyChanged(nameof(SystemStatusIcon)); } } }

        public string Installed { get => _installed; private set { if (value != _installed) { _installed = value; RaisePropertyChanged(nameof(Installed)); } } }

        public string OfflineMode { get => _offlineMode; private set { if (value != _offlineMode) { _offlineMode = value; RaisePropertyChanged(nameof(OfflineMode)); } } }

        public Visibility MainGridErrorMsgVisibility
        {
            get => _mainGridErrorMsgVisibility;
            set
            {
                _mainGridErrorMsgVisibility = value;
                RaisePropertyChanged(nameof(MainGridErrorMsgVisibility));
            }
        }

        public Visibility MainGridVisibility
        {
            get => _mainGridVisibility;
            set
            {
                _mainGridVisibility = value;
                RaisePropertyChanged(nameof(MainGridVisibility));
            }
        }

        public Visibility InitializingMsgVisibility
        {
            get => _initializingMsgVisibility;
            set
            {
                _initializingMsgVisibility = value;
                RaisePropertyChanged(nameof(InitializingMsgVisibility));
            }
        }


        /// <summary>
        /// Handles completion of the database list retrieval and marks the message Complete. A null
        /// payload means loading is still in progress, so the screen stays initialising with the
        /// grid hidden.
        /// </summary>
        public void HandleMainGridErrorMsg(Message message)
        {
            App.Logger.Info("HandleMainGridErrorMsg() entering...");
            message.HandledStatus = MessageHandledStatus.Complete;

            List<Database> DatabaseAvailableTypes = null;

            if (message.Payload == null)
            {
                IsInitialising = true;
                MainGridVisibility = Visibility.Collapsed;
                return;
            }
            DatabaseAvailableTypes = message.Payload as List<Database>;

            // Once a payload arrives, initialising ends whatever the list holds.
            IsInitialising = false;

            // The error message replaces the grid only when both the received list and the current
            // collection are empty; if either has entries the grid is shown.
            if (DatabaseAvailableTypes.Count == 0 && vmDBUpdatesSchedules != null && vmDBUpdatesSchedules.DBUpdateList.Count == 0)
            {
                MainGridVisibility = Visibility.Collapsed;
                MainGridErrorMsgVisibility = Visibility.Visible;
                return;
            }
            MainGridErrorMsgVisibility = Visibility.Collapsed;
            MainGridVisibility = Visibility.Visible;
            App.Logger.Info("HandleMainGridErrorMsg() exiting...");
        }

        public void HandleSystemStatusChange(Message message)
        {
            // Leaves the message NotHandled, unlike HandleMainGridErrorMsg, which marks its
            // message Complete.
            message.HandledStatus = MessageHandledStatus.NotHandled;
            // A null payload or a string payload both show the disconnected look; the string
            // becomes the status text.
            if (message.Payload == null)
            {
                UpdateStatus($"{LanguageManager.GetLanguageString("KeyDUDisconnected")}", isDisconnected: true);
                return;
            }

            if (message.Payload is string)
            {
                UpdateStatus(message.Payload as string, isDisconnected: true);
                return;
            }

            if (message.Payload is ServiceStatus)
            {
                // The stored status feeds UpdateStatus, IsOfflineMode, CheckServiceStatus and
                // CheckAndUpdateLicence.
                _serviceStatus = message.Payload as ServiceStatus;
                App.Logger.InfoFormat("Service state is {0}, error is {1}", _serviceStatus.State, _serviceStatus.Error);
                // Raising a change for Databases makes the bound list views re-read the same
                // collection after each status change.
                RaisePropertyChanged(nameof(Databases));

                CheckAndUpdateLicence();

                // If the empty-list error was showing, the screen returns to the initialising
                // state so a later list message can decide again.
                if (MainGridErrorMsgVisibility == Visibility.Visible)
                {
                    IsInitialising = true;
                    MainGridErrorMsgVisibility = Visibility.Collapsed;
                }
                UpdateStatus();
                return;
            }


            // Any other payload type is only logged as a warning, and the status bar is left
            // unchanged.
            App.Logger.WarnFormat("HandleSystemStatusChange received unknown type {0}", message.Payload.GetType().Name);
        }

        /// <summary>
        /// Chooses the icon and text by precedence: no status or disconnected, then error, then
        /// downloading or installing, then running; any other state leaves icon and text empty.
        /// Example: Running with 5 databases, 3 of them installed, none in ERROR or WARNING, and no
        /// message gives the green icon, an available text formatted with 5 and an installed text
        /// formatted with 3.
        /// </summary>
        public void UpdateStatus(string systemMessage = null, bool isDisconnected = false)
        {
            string statusIcon = string.Empty;
            string statusText = string.Empty;
            string installedText = string.Empty;

            if (_serviceStatus == null || isDisconnected)
            {
                statusIcon = "/Images/circle_grey.png";
                statusText = systemMessage;
            }
            else if (_serviceStatus.HasError)
            {
                statusIcon = "/Images/circle_red.png";
                var statusMessage = StatusMessage.Resolve(_serviceStatus, _licenceManager);
                // The text is resolved from the status through the notification manager in the UI
                // language, with the resolved message's parameters.
                statusText = _notificationManager.GetNotificationText(statusMessage.Id, UISettings.ISOLanguage, statusMessage.Parameters);

                // if the error is about invalid licence, update the dataservice licence
                if (_dataLayerService != null && statusMessage.Id == (int)NotificationCodes.DataUpdateNullLicence
                    && _licenceManager.IsLicenceValid())
                {
                    // restart the data update service so as to update the licence at the windows service level
                    _dataLayerService.StopDataUpdateService();
                    _dataLayerService.StartDataUpdateService();
                }
            }
            else if ((int)ServiceStateEnum.Downloading == (int)_serviceStatus.State || (int)ServiceStateEnum.Installing == (int)_serviceStatus.State)
            {
                statusIcon = "/Images/circle_orange.png";
                var statusMessage = StatusMessage.Resolve(_serviceStatus, _licenceManager);
                // A downloading message from a status that did not come from the service is shown
                // as the offline-mode disabled-function text instead.
                if (statusMessage.Id == (int)NotificationCodes.SystemDownloading && !_serviceStatus.FromService)
                    statusText = _notificationManager.GetNotificationText((int)NotificationCodes.DisabledFunctionOfflineMode, UISettings.ISOLanguage, statusMessage.Parameters);
                else
                    statusText = _notificationManager.GetNotificationText(statusMessage.Id, UISettings.ISOLanguage, statusMessage.Parameters);
            }
            else if ((int)ServiceStateEnum.Running == (int)_serviceStatus.State)
            {
                // An empty database list counts as a major error too, so a running service with no
                // databases shows orange.
                var HasMajorError = (!vmDBUpdatesSchedules.DBUpdateList.Any())
                    || vmDBUpdatesSchedules.DBUpdateList.Any(db => db.DBStatus == DBStatusEnum.ERROR || db.DBStatus == DBStatusEnum.WARNING);

                statusIcon = HasMajorError ? "/Images/circle_orange.png" : "/Images/circle_green.png";

                // A supplied message replaces the counts, and the installed text then stays empty.
                if (string.IsNullOrEmpty(systemMessage))
                {
                    statusText = string.Format(LanguageManager.GetLanguageString("KeyXAvailableDB"), vmDBUpdatesSchedules.DBUpdateList.Count());
                    installedText = string.Format(LanguageManager.GetLanguageString("KeyXInstalled"), vmDBUpdatesSchedules.DBUpdateList.Where(db => db.IsInstalled).Count());
                }
                else
                {
                    statusText = systemMessage;
                }
            }

            // The offline label is set apart from the branches above and needs a known status with
            // IsOffline set.
            string offlineModeText = _serviceStatus != null && _serviceStatus.IsOffline ? LanguageManager.GetLanguageString("KeyOfflineMode") : string.Empty;

            // All values are computed on the calling thread and only the property writes run on
            // the UI thread. BeginInvoke queues the writes, so the caller can return before the
            // properties change.
            Action handleUpdate = () =>
            {
                SystemStatusIcon = statusIcon;
                SystemStatus = statusText;
                Installed = installedText;
                OfflineMode = offlineModeText;
            };
            if (Application.Current.Dispatcher.CheckAccess())
            {
                handleUpdate();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(handleUpdate);
            }
        }

        public bool IsOfflineMode()
        {
            // True when the last status is offline or has an error; false before any status has
            // arrived.
            return _serviceStatus != null && (_serviceStatus.IsOffline || _serviceStatus.HasError);
        }

        //Check started or disabled for the database with selected schedule
        public void SetStartStopButtonStatus()
        {
            // With no selection the flags keep their previous values; otherwise both are reset
            // before one may be enabled.
            if (_selectedDB == null) return;
            StartButtonIsEnabled = false;
            StopButtonIsEnabled = false;


            if ((DatabaseViewModel.DBState.NOTRUNNING == _selectedDB.DBCurrentState) && _selectedDB.UpdatesAvailable)
            {
                // Example: continuous mode without the ERROR flag gives Start false and Stop true;
                // a non-continuous mode gives Start true and Stop false; continuous with ERROR
                // gives Start true. Any state other than not running with updates, or running,
                // leaves both disabled.
                StartButtonIsEnabled = _selectedDB.InstallMode != ScheduleMode.CONTINUOUS || _selectedDB.DBStatus.HasFlag(DBStatusEnum.ERROR);
                StopButtonIsEnabled = !StartButtonIsEnabled;
            }
            else if (_selectedDB.DBCurrentState == DatabaseViewModel.DBState.RUNNING)
            {
                StopButtonIsEnabled = true;
            }
        }

        public DelegateCommand LoadData
        {
            get
            {
                // The command is built on first read and reused afterwards.
                if (_loadData == null)
                {
                    _loadData = new DelegateCommand(LoadInitialData);
                }
                return _loadData;
            }
        }
        /// <summary>
        /// Load data asynchronously
        /// </summary>
        /// <param name="state"></param>
        private void LoadInitialData(object state)
        {
            // The order matters: PostInitialize resolves the data layer service and settings used
            // later, the list then loads, and only then does _initialized let new selections load
            // quick updates. The steps after PostInitialize still run when it returned early on a
            // disconnected channel.
            PostInitialize();
            vmDBUpdatesSchedules.LoadInitialData();
            _initialized = true;
            // When the view model was built to show system settings, the dialog opens after
            // loading and the initialising state ends.
            if (_showSystemSettings)
            {
                ShowSystemSettings(null);
                IsInitialising = false;
            }

            // Runs last, once the service and any status received during loading are available.
            CheckAndUpdateLicence();
           
        }


        /// <summary>
        /// Returns false and shows a notification while the last known status is downloading or
        /// installing; returns true when no status has arrived yet.
        /// </summary>
        public bool CheckServiceStatus()
        {
            if (_serviceStatus != null && ((int)ServiceStateEnum.Downloading == (int)_serviceStatus.State || (int)ServiceStateEnum.Installing == (int)_serviceStatus.State))
            {
                StylesManager.ShowNotification(owner: null, code: NotificationCodes.DisabledFunctionWhileUpdating);
                return false;
            }
            return true;
        }
        // Actions for search methods
        private void InitializeSearchActions()
        {
            // RecordSelectedDB remembers the current selection, and ResetSelectedDB reassigns null
            // and then that record so SelectedDB raises its change twice; ResetSelectedDB does
            // nothing when nothing was recorded.
            NullifySelectedDB = () => { SelectedDB = null; };
            RecordSelectedDB = () => { _currentSelectedDB_ForSearch = SelectedDB; };
            ResetSelectedDB = () =>
            {
                if (_currentSelectedDB_ForSearch == null) return;
                SelectedDB = null;
                SelectedDB = _currentSelectedDB_ForSearch;
            };
        }

        /// <summary>
        /// Sets the flags directly without consulting the selected database's state.
        /// </summary>
        internal void SetStartStopButtonOnPlay()
        {
            StartButtonIsEnabled = false;
            StopButtonIsEnabled = true;
        }

        internal void SetManualActionButtonState()
        {
            // With no selection both flags keep their previous values.
            if (_selectedDB != null)
            {
                // Manual install is always allowed when it's not running
                ManualInstallButtonIsEnabled = _selectedDB.DBCurrentState == DatabaseViewModel.DBState.NOTRUNNING;
                // Other manual actions are allowed only if the DB is installed
                ManualActionButtonIsEnabled = _selectedDB.IsInstalled && _selectedDB.DBCurrentState == DatabaseViewModel.DBState.NOTRUNNING;
            }
        }

        /// <summary>
        /// if status reads 'Could not insatall licence', do a check whether a licence
        /// file is present in local user profile, 
        /// if there is, try to install - the licence XML may legitimately change between runs
        /// because the version number changes!
        /// </summary>
        private void CheckAndUpdateLicence()
        {
            // A licence install is tried only when the service and a status are both known, the
            // status error is one of the two licence codes, and a user profile exists for the
            // current Windows user name. The continuation runs on the synchronization context
            // current at the call and logs success only when the result is non-null and valid.
            if (_dataLayerService != null && _serviceStatus != null)
                if ((int)_serviceStatus.Error == (int)NotificationCodes.DataUpdateNullLicence ||
                    (int)_serviceStatus.Error == (int)NotificationCodes.DataUpdateLicenceInvalidForProduct)
                    if (UserProfileManager.UserProfileExists(Environment.UserName))
                    {
                        // we need to reinstate licence, which resides in current
                        // user's local profile folder
                        App.Logger.InfoFormat("Attempting to install licence using user profile {0}", Environment.UserName);
                        _dataLayerService.InstallLicenceAsync(null).ContinueWith(t =>
                        {
                            if (t.IsCompleted)
                                App.Logger.InfoFormat("Install licence with user profile {0}", t.Result != null && t.Result.IsValid ? "succeeded" : "failed");
                        }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                    }
        }

        /// <summary>
        /// Starts true so the screen opens in its initialising state.
        /// </summary>
        private bool _isInitialising = true;

        /// <summary>
        /// Created in the constructor and shared with this view model; its DBUpdateList backs
        /// Databases and the status counts.
        /// </summary>
        private DatabaseHandlerViewModel vmDBUpdatesSchedules;
        /// <summary>
        /// Stays null until PostInitialize runs; CheckAndUpdateLicence and the licence restart in
        /// UpdateStatus test it for null.
        /// </summary>
        private IDataLayerService _dataLayerService;
        public bool _showInstruction = true;
        /// <summary>
        /// System settings read in PostInitialize; null while the channel was down at load time.
        /// </summary>
        private SystemConfiguration _sc;

        private IDataUpdateController _controller;
        private INotificationManager _notificationManager;
        private ILicenceManager _licenceManager;
        private DatabaseViewModel _selectedDB;
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by LoadInitialData after the list loads; gates quick-update loading in the
        /// SelectedDB setter.
        /// </summary>
        private bool _initialized;
        private Visibility _mainGridErrorMsgVisibility = Visibility.Collapsed;
        /// <summary>
        /// The grid starts hidden and is shown by HandleMainGridErrorMsg once a non-empty list
        /// arrives.
        /// </summary>
        private Visibility _mainGridVisibility = Visibility.Hidden;
        private Visibility _initializingMsgVisibility = Visibility.Hidden;
        private bool _showSystemSettings;
        private UninstallDatabaseViewModel _uninstallDatabaseVM;
        private SystemSettingsViewModel _systemSettingsVM;
        private AboutViewModel _AboutVM;
        /// <summary>
        /// Last ServiceStatus received by HandleSystemStatusChange; null until the first one.
        /// </summary>
        private ServiceStatus _serviceStatus;
        /// <summary>
        /// Read once in the constructor from the user settings.
        /// </summary>
        public int DatabaseOutOfDateDays;
        private IJATOSettingsProvider EVVOTIASettings;
        /// <summary>
        /// DBCode of the last non-null selection; the SelectedDB setter compares against it to tell
        /// a new database from a reselection.
        /// </summary>
        private string previousDBCode = null;
        private DatabaseViewModel _previouslySelectedDB;
        /// <summary>
        /// Selection saved by RecordSelectedDB for ResetSelectedDB to restore.
        /// </summary>
        private DatabaseViewModel _currentSelectedDB_ForSearch = null;
        private bool _startButtonIsEnabled;
        private bool _stopButtonIsEnabled;
        private bool _propertiesButtonIsEnabled;
        private bool _manualInstallButtonIsEnabled;
        private bool _manualActionButtonIsEnabled;
        private DelegateCommand _dbPropertiesCommand;
        private DelegateCommand _manualInstall_DatabaseCommand;
        private DelegateCommand _manualInstall_QuickUpdateCommand;
        private DelegateCommand _premark_DatabaseCommand;
        private DelegateCommand _systemSettingsCommand;
        private DelegateCommand _AboutCommand;
        private ICommand _SystemDiagCommand;
        private DelegateCommand _consultDUUserManualCommand;
        private DelegateCommand _searchKnowledgeCommand;
        private DelegateCommand _openSupportCaseCommand;
        private DelegateCommand _dbPlayCommand;
        private DelegateCommand _dbStopCommand;
        private DelegateCommand _dbUninstallCommand;
        private string _systemStatus;
        private string _systemStatusIcon;
        private string _installed;
        private string _offlineMode;
        private DelegateCommand _loadData;
    }
}
