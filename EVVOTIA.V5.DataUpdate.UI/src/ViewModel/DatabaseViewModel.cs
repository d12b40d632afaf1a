/*
 * Backs one database row in the data-update UI. It holds the settings of a DatabaseConfiguration,
 * the install and download schedule modes, the quick-update list and the status panel state, and
 * it writes changes back through the data layer service. The constructor copies the configuration
 * into fields and builds the schedule lists. Bound properties are then set from the UI or copied
 * in with CopyFrom, and SaveConfig maps them back onto the configuration. HandleDBStatusChange
 * takes each status message and updates the install dates, status enums, quick-update rows and
 * panel message, then asks the parent to refresh its buttons. Quick updates are fetched on a
 * background task and merged under a timed lock that UpdateQuickUpdateFileStatus also takes.
 */
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.DataUpdate.UI.Interface;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.MessageCodes;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// One instance per configured database. The _parent supplies the service connection check, the
    /// out-of-date threshold in days, the service status check and the start/stop and manual-action
    /// button refreshes that most lifecycle methods call.
    /// </summary>
    public class DatabaseViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.ObservableObject
    {
        /// <summary>
        /// Local run state used by Play, Stop and CanInstall. HandleDBStatusChange sets RUNNING for
        /// every status except the two stopping states, and only Stop sets STOPPING.
        /// </summary>
        public enum DBState
        {
            RUNNING = 0,
            NOTRUNNING = 1,
            STOPPING = 2,
        }

        #region .Members..(private)
        /// <summary>
        /// Shared by all instances and used only in HandleDBStatusChange, where it turns an error
        /// status message id and its parameters into display text in the UI language.
        /// </summary>
        private static NotificationManager _notificationManager = new NotificationManager(null);

        /// <summary>
        /// GetDatabaseFiles takes a file when its base name equals this name (case-insensitive) or
        /// its extension matches either of the two extensions below. ValidateDatabaseFiles uses the
        /// same constants to decide which install files are present.
        /// </summary>
        public const string DatabaseInstallFilename = "JATODATA";
        /// <summary>
        /// Name of the control file. ValidateDatabaseFiles decodes it with an XOR key and checks it
        /// for a fixed marker when no ready database file is present.
        /// </summary>
        public const string DatabaseInstallControlFilename = "JATODATA.CFG";
        public const string DatabaseInstallLicenceFileExtension = @".ENC";
        public const string DatabaseFileExtension = @".DBS";
        private DatabaseType _databaseType;
        private DatabaseConfiguration _config;
        /// <summary>
        /// Backing field for the lazy _dataLayer property. The constructor seeds it from the
        /// parent's DataService, so the dependency factory is consulted only when that value was
        /// null.
        /// </summary>
        private IDataLayerService __dataLayer;
        private DatabaseHandlerViewModel _parent;
        /// <summary>
        /// Master list of quick-update rows. QuickUpdates wraps this same list in a BindingList,
        /// and merges and status edits on it are done under _lock.
        /// </summary>
        private List<QuickUpdateViewModel> __databaseUpdates = new List<QuickUpdateViewModel>();
        /// <summary>
        /// Taken through TimedLock with a five-second timeout by HandleQuickUpdates and
        /// UpdateQuickUpdateFileStatus, which can run on different threads.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Last non-user-data status received. It is null until the first status message, so
        /// LoadQuickUpdates and HandleQuickUpdates check it for null before reading State.
        /// </summary>
        private DatabaseStatus _currentDBStatus;
        /// <summary>
        /// Saved by HandleStopAndPause before it swaps in the stopped or paused brush. Resume or
        /// Start puts it back.
        /// </summary>
        private LinearGradientBrush _prevProgressContainerBackground;
        /// <summary>
        /// Set true before a quick-update fetch starts and cleared only when the fetch returns a
        /// non-empty list.
        /// </summary>
        private bool _isInitialising;
        private bool _showNoDBUpdatesMessage;
        private bool _showNoDBInstalledMessage;
        /// <summary>
        /// Never read inside this class. Assigning OpenProperties only serves to open the property
        /// editor.
        /// </summary>
        private int _openProperties;
        /// <summary>
        /// Written directly by the constructor from the parent's check. Later changes go through
        /// IsServiceConnected so the mode texts refresh.
        /// </summary>
        private bool _isServiceConnected;
        // These are the individual fields referred by the schedules: START
        private Enums.ScheduleMode _scheduleFrequencyMode;
        /// <summary>
        /// Starts at LOW. Initialize_Priority replaces it from the configuration during
        /// construction.
        /// </summary>
        private Enums.SchedulePriority _dbschedulePriority = Enums.SchedulePriority.LOW;
        private bool _premark = false;
        private bool _archiveFiles = false;
        private bool _useWeeklyDBUpdate = false;
        private bool _dbOnly = false;
        private bool _isVolumeDB = false;
        private bool _applyVolumes = false;
        #region - Schedules
        /// <summary>
        /// Starts as NOTRUNNING, so Play works on a fresh instance until the first status message
        /// sets the state.
        /// </summary>
        private DBState _dbCurrentState = DBState.NOTRUNNING;
        private Visibility _applyVolumesVisibility = Visibility.Collapsed;
        /// <summary>
        /// One empty collection shared as the display list whenever a mode is not SCHEDULE. Nothing
        /// in this class adds to it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> _lstEmptySchedules = new System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel>();
        private System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> _lstSchedulesDownload = new System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel>();
        private System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> _lstSchedulesInstall = new System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel>();
        /// <summary>
        /// Chooses which key of _mapScheduleTypeMode the ScheduleFrequencyMode setter writes into.
        /// It defaults to INSTALL.
        /// </summary>
        private Enums.ScheduleType _scheduledDisplayed = Enums.ScheduleType.INSTALL;
        private Enums.ScheduleMode _downloadMode = Enums.ScheduleMode.NONE;
        private Enums.ScheduleMode _installMode = Enums.ScheduleMode.NONE;
        private System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> _lstDownloadSchedulesDisplay = new System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel>();
        private System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> _lstInstallSchedulesDisplay = new System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel>();
        /// <summary>
        /// Maps each schedule type to its mode. Initialize_Schedules seeds both the INSTALL and
        /// DOWNLOAD keys. Play, Stop and the status handler write the INSTALL entry alongside
        /// InstallMode so the two stay equal.
        /// </summary>
        public System.Collections.Generic.Dictionary<Enums.ScheduleType, Enums.ScheduleMode> _mapScheduleTypeMode = new System.Collections.Generic.Dictionary<Enums.ScheduleType, Enums.ScheduleMode>();
        #endregion
        // Properties End
        private System.Collections.ObjectModel.ObservableCollection<string> _researchLevels = new ObservableCollection<string>();
        private string _selectedResearchLevel;
        private BindingList<QuickUpdateViewModel> _quickUpdates;
        private string _countryCode = string.Empty;
        private string _dbDescription = string.Empty;
        private string _dbCode = string.Empty;
        /// <summary>
        /// These three dates stay null until a Database record with values is applied by
        /// UpdateDatabaseInstallStatus or Update.
        /// </summary>
        private DateTime? _lastInstalledUpdateDate = null;
        private DateTime? _dbDate = null;
        private DateTime? _cutOffDate = null;
        private bool _scheduleState = true;
        private string _updateMode = string.Empty;
        private short _progress;
        /// <summary>
        /// Created by the constructor for this database code and never null afterwards. The panel
        /// message, progress visibility and brushes are all read and written through it.
        /// </summary>
        private DatabaseStatusViewModel _dbStatusVM;
        private bool _isInstalled;
        private bool _isSelected;
        private DelegateCommand _dbPropertiesCommand;
        /// <summary>
        /// The stored status enum. When no explicit visual state is set, DBStatus_VisualState
        /// derives the visual state from this value.
        /// </summary>
        private DBStatusEnum _dbStatus;
        private DBStatusVisualStateEnum _dbStatus_VisualState;
        /// <summary>
        /// Row matched or created by the last UpdateQuickUpdateFileStatus call. The error branch of
        /// HandleDBStatusChange marks it ERROR.
        /// </summary>
        private QuickUpdateViewModel _currentDBUpdate;
        private UserDataManager _userDataManagerViewModel;
        private bool _updatesAvailable;
        public string ImportInitialDirectory = "";
        #endregion // .members.(private)
        #region .. Properties ..(public)
        #region   ... Scheduling...(public)
        // - Properties 
        public DBState DBCurrentState { get { return _dbCurrentState; } set { _dbCurrentState = value; } }
        public Visibility ApplyVolumesVisibility
        {
            get { return _applyVolumesVisibility; }
            set
            {
                _applyVolumesVisibility = value;
                RaisePropertyChanged("ApplyVolumesVisibility");
            }
        }
        public DatabaseConfiguration Config { get { return _config; } }
        public System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> LSTSchedulesDownload
        {
            get { return _lstSchedulesDownload; }
            set { _lstSchedulesDownload = value; }
        }
        public System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> LSTSchedulesInstall
        {
            get { return _lstSchedulesInstall; }
            set { _lstSchedulesInstall = value; }
        }
        /// <summary>
        /// The stored value is not read anywhere here. Any assignment, even the same value, calls
        /// ShowDBEditableProperties, so a binding can use this property as a trigger to open the
        /// editor.
        /// </summary>
        public int OpenProperties
        {
            get { return _openProperties; }
            set
            {
                _openProperties = value;
                ShowDBEditableProperties(null);
            }
        }
        public Enums.ScheduleType ScheduledDisplayed
        {
            get { return _scheduledDisplayed; }
            set { _scheduledDisplayed = value; }
        }
        /// <summary>
        /// The setter raises only the two mode texts, and only when the value actually changes,
        /// because those texts show NOTCONNECTED while the service is disconnected.
        /// </summary>
        public bool IsServiceConnected
        {
            get
            {
                return _isServiceConnected;
            }
            set
            {
                if (_isServiceConnected != value)
                {
                    _isServiceConnected = value;
                    RaisePropertyChanged("DownloadModeText");
                    RaisePropertyChanged("InstallModeText");
                }
            }
        }
        /// <summary>
        /// Switches the displayed download schedule list along with the mode. SCHEDULE shows
        /// _lstSchedulesDownload, and CONTINUOUS or NONE shows the shared empty list. It does not
        /// write _mapScheduleTypeMode, so callers update the map themselves where they need to.
        /// </summary>
        public Enums.ScheduleMode DownloadMode
        {
            get { return _downloadMode; }
            set
            {
                _downloadMode = value;
                RaisePropertyChanged("DownloadMode");
                RaisePropertyChanged("DownloadModeText");
                if (value == Enums.ScheduleMode.SCHEDULE)
                {
                    DownloadSchedulesDisplay = _lstSchedulesDownload;
                }
                else DownloadSchedulesDisplay = _lstEmptySchedules;
            }
        }
        /// <summary>
        /// Precedence is not connected, then updates unavailable, then the real mode. For example,
        /// a connected service with UpdatesAvailable false shows the UNAVAILABLE text whatever the
        /// download mode is.
        /// </summary>
        public string DownloadModeText
        {
            get
            {
                if (!IsServiceConnected)
                {
                    return Enums.ScheduleMode.NOTCONNECTED.Translate();
                }
                else if (!UpdatesAvailable)
                {
                    return Enums.ScheduleMode.UNAVAILABLE.Translate();
                }
                return _downloadMode.Translate();
            }
        }
        /// <summary>
        /// Works like DownloadMode for the install list. Play, Stop and the status handler assign
        /// it together with the INSTALL entry of _mapScheduleTypeMode.
        /// </summary>
        public Enums.ScheduleMode InstallMode
        {
            get { return _installMode; }
            set
            {
                _installMode = value;
                RaisePropertyChanged("InstallMode");
                RaisePropertyChanged("InstallModeText");
                if (value == Enums.ScheduleMode.SCHEDULE)
                {
                    InstallSchedulesDisplay = _lstSchedulesInstall;
                }
                else InstallSchedulesDisplay = _lstEmptySchedules;
            }
        }
        /// <summary>
        /// Uses the same precedence as DownloadModeText, then appends " *" for DB-only installs.
        /// For example, a disconnected service with DBOnly set gives the NOTCONNECTED text followed
        /// by " *".
        /// </summary>
        public string InstallModeText
        {
            get
            {
                var retVal = IsServiceConnected ? (UpdatesAvailable ? InstallMode.Translate() : Enums.ScheduleMode.UNAVAILABLE.Translate()) : Enums.ScheduleMode.NOTCONNECTED.Translate();
                if (DBOnly)
                {
                    retVal += " *";
                }
                return retVal;
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> DownloadSchedulesDisplay
        {
            get { return _lstDownloadSchedulesDisplay; }
            set
            {
                _lstDownloadSchedulesDisplay = value;
                RaisePropertyChanged("DownloadSchedulesDisplay");
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<ScheduleViewModel> InstallSchedulesDisplay
        {
            get { return _lstInstallSchedulesDisplay; }
            set
            {
                _lstInstallSchedulesDisplay = value;
                RaisePropertyChanged("InstallSchedulesDisplay");
            }
        }
        /// <summary>
        /// Stores the map, then pushes both entries through DownloadMode and InstallMode so the
        /// display lists and texts follow. The assigned map must contain both the DOWNLOAD and
        /// INSTALL keys, or the indexer throws KeyNotFoundException.
        /// </summary>
        public System.Collections.Generic.Dictionary<Enums.ScheduleType, Enums.ScheduleMode> MapScheduleTypeMode
        {
            get { return _mapScheduleTypeMode; }
            set
            {
                _mapScheduleTypeMode = value;
                DownloadMode = _mapScheduleTypeMode[Enums.ScheduleType.DOWNLOAD];
                InstallMode = _mapScheduleTypeMode[Enums.ScheduleType.INSTALL];
            }
        }
        /// <summary>
        /// Writes the chosen mode into the map entry that ScheduledDisplayed names. DownloadMode
        /// and InstallMode themselves are left unchanged.
        /// </summary>
        public Enums.ScheduleMode ScheduleFrequencyMode
        {
            get { return _scheduleFrequencyMode; }
            set
            {
                _scheduleFrequencyMode = value;
                _mapScheduleTypeMode[_scheduledDisplayed] = _scheduleFrequencyMode;
                RaisePropertyChanged("ScheduleFrequencyMode");
            }
        }
        public Enums.SchedulePriority DBSchedulePriority
        {
            get { return _dbschedulePriority; }
            set
            {
                _dbschedulePriority = value;
                RaisePropertyChanged("DBSchedulePriority");
                RaisePropertyChanged("Priority");
            }
        }
        /// <summary>
        /// Builds the priority's integer value, then " - ", then a translated label. MEDIUM and
        /// HIGH have their own label keys, and every other value uses the low key.
        /// </summary>
        public string Priority
        {
            get
            {
                var name = (DBSchedulePriority == Enums.SchedulePriority.MEDIUM) ? "KeyMedium" : (DBSchedulePriority == Enums.SchedulePriority.HIGH) ? "KeyHigh_2" : "KeyLow_2";
                return (int)DBSchedulePriority + " - " + LanguageManager.GetLanguageString(name);
            }
        }
        public bool PreMark
        {
            get { return _premark; }
            set
            {
                _premark = value;
                RaisePropertyChanged("PreMark");
                RaisePropertyChanged("PreMarkDisplay");
            }
        }
        /// <summary>
        /// Translated Yes/No text for display. The PreMark setter raises this name so the text
        /// refreshes with the flag.
        /// </summary>
        public string PreMarkDisplay
        {
            get
            {
                if (!_premark)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                return LanguageManager.GetLanguageString("KeyYes");
            }
        }
        public bool ArchiveFiles
        {
            get { return _archiveFiles; }
            set
            {
                _archiveFiles = value;
                RaisePropertyChanged("ArchiveFiles");
                RaisePropertyChanged("ArchiveFilesDisplay");
            }
        }
        /// <summary>
        /// Follows the same Yes/No pattern, refreshed by the ArchiveFiles setter.
        /// </summary>
        public string ArchiveFilesDisplay
        {
            get
            {
                if (!_archiveFiles)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                return LanguageManager.GetLanguageString("KeyYes");
            }
        }
        public bool UseWeeklyDBUpdate
        {
            get { return _useWeeklyDBUpdate; }
            set
            {
                _useWeeklyDBUpdate = value;
                RaisePropertyChanged("UseWeeklyDBUpdate");
                RaisePropertyChanged("UseWeeklyDBUpdateDisplay");
            }
        }
        /// <summary>
        /// Translated Yes/No for the weekly-update flag. SaveConfig turns that flag into Weekly or
        /// Delta_Only.
        /// </summary>
        public string UseWeeklyDBUpdateDisplay
        {
            get
            {
                if (!_useWeeklyDBUpdate)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                return LanguageManager.GetLanguageString("KeyYes");
            }
        }
        /// <summary>
        /// Also raises InstallModeText because that text carries the " *" suffix for DB-only
        /// installs.
        /// </summary>
        public bool DBOnly
        {
            get { return _dbOnly; }
            set
            {
                _dbOnly = value;
                RaisePropertyChanged("DBOnly");
                RaisePropertyChanged("DBOnlyDisplay");
                RaisePropertyChanged("InstallModeText");
            }
        }
        /// <summary>
        /// Translated Yes/No for the DB-only flag. SaveConfig maps the flag to DBOnly or Full.
        /// </summary>
        public string DBOnlyDisplay
        {
            get
            {
                if (!_dbOnly)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                return LanguageManager.GetLanguageString("KeyYes");
            }
        }
        /// <summary>
        /// Set from the configuration at construction and copied by CopyFrom. It has no Yes/No
        /// display counterpart.
        /// </summary>
        public bool IsVolumeDB { get { return _isVolumeDB; } set { _isVolumeDB = value; RaisePropertyChanged("IsVolumeDB"); } }
        /// <summary>
        /// Saved as ApplyVolumesUpdates by SaveConfig. Whether the option is offered depends on
        /// ApplyVolumesVisibility, not on this flag.
        /// </summary>
        public bool ApplyVolumes
        {
            get { return _applyVolumes; }
            set
            {
                _applyVolumes = value;
                RaisePropertyChanged("ApplyVolumes");
                RaisePropertyChanged("ApplyVolumesDisplay");
            }
        }
        /// <summary>
        /// Translated Yes/No refreshed by the ApplyVolumes setter.
        /// </summary>
        public string ApplyVolumesDisplay
        {
            get
            {
                if (!_applyVolumes)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                return LanguageManager.GetLanguageString("KeyYes");
            }
        }
        /// <summary>
        /// Neither ResearchLevels nor SelectedResearchLevel raises change notification, so
        /// replacing the collection is not seen by existing bindings.
        /// </summary>
        public ObservableCollection<string> ResearchLevels
        {
            get { return _researchLevels; }
            set { _researchLevels = value; }
        }
        public string SelectedResearchLevel
        {
            get { return _selectedResearchLevel; }
            set { _selectedResearchLevel = value; }
        }
        #endregion //     ...  Scheduling (public)
        #region        .... Database install (public)
        public BindingList<QuickUpdateViewModel> QuickUpdates
        {
            get { return _quickUpdates; }
            set
            {
                _quickUpdates = value;
                RaisePropertyChanged("QuickUpdates");
            }
        }
        /// <summary>
        /// Also raises Country because Country is derived by translating this code.
        /// </summary>
        public string CountryCode
        {
            get
            {
                return _countryCode;
            }
            set
            {
                _countryCode = value;
                RaisePropertyChanged("CountryCode");
                RaisePropertyChanged("Country");
            }
        }
        public string Country
        {
            get
            {
                return CountryEVVOTIACodeToTranslatedNameConverter.Translate(_countryCode);
            }
        }
        /// <summary>
        /// Falls back to the translated type and country name joined by a space when no description
        /// is stored. Setting an empty string brings that fallback back.
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(_dbDescription))
                {
                    return string.Format("{0} {1}", DatabaseType, Country);
                }
                return _dbDescription;
            }
            set
            {
                _dbDescription = value;
                RaisePropertyChanged("Description");
            }
        }
        /// <summary>
        /// Translates _databaseType, which only the constructor sets. The DBCode setter raises this
        /// name, but the text depends on the type, not the code.
        /// </summary>
        public string DatabaseType
        {
            get
            {
                return DatabaseTypeToTranslatedTextConverter.Translate(_databaseType.ToString());
            }
        }
        public string DBCode
        {
            get { return _dbCode; }
            set
            {
                _dbCode = value;
                RaisePropertyChanged("DBCode");
                RaisePropertyChanged("DatabaseType");
            }
        }
        /// <summary>
        /// Also raises DatabaseStatusColour because the colour depends on how old this date is.
        /// </summary>
        public DateTime? LastInstalledUpdateDate
        {
            get { return _lastInstalledUpdateDate; }
            set
            {
                _lastInstalledUpdateDate = value;
                RaisePropertyChanged("LastInstalledUpdateDate");
                RaisePropertyChanged("DatabaseStatusColour");
            }
        }
        public DateTime? DBDate
        {
            get { return _dbDate; }
            set
            {
                _dbDate = value;
                RaisePropertyChanged("DBDate");
            }
        }
        public DateTime? CutOffDate
        {
            get { return _cutOffDate; }
            set
            {
                _cutOffDate = value;
                RaisePropertyChanged("CutOffDate");
            }
        }
        /// <summary>
        /// Compares elapsed days, including fractions, with the parent's threshold. With a
        /// threshold of 30, an install 31.5 days ago gives 31.5 &gt; 30 and returns true. Exactly
        /// 30 days returns false. A null date always counts as current.
        /// </summary>
        public bool IsDatabaseOutOfDate
        {
            get
            {
                if (LastInstalledUpdateDate != null)
                {
                    return (DateTime.Now - LastInstalledUpdateDate.Value).TotalDays > _parent.DatabaseOutOfDateDays;
                }
                return false;
            }
        }
        /// <summary>
        /// Red when the database is out of date, otherwise a fixed dark colour given as an ARGB hex
        /// string for the binding.
        /// </summary>
        public string DatabaseStatusColour
        {
            get
            {
                if (IsDatabaseOutOfDate)
                {
                    return "Red";
                }
                return "#FF384649";
            }
        }
        /// <summary>
        /// Repeats the out-of-date test. When it passes, the localized format receives the type and
        /// country text and the threshold in days. Otherwise it returns null so no tooltip is
        /// shown.
        /// </summary>
        public string DatabaseStatusTooltip
        {
            get
            {
                if (LastInstalledUpdateDate != null)
                {
                    if ((DateTime.Now - LastInstalledUpdateDate.Value).TotalDays > _parent.DatabaseOutOfDateDays)
                    {
                        return String.Format(LanguageManager.GetLanguageString("KeyDatabaseOutOfDate"), DatabaseType + " " + Country, _parent.DatabaseOutOfDateDays.ToString());
                    }
                }
                return null;
            }
        }
        #endregion //   .... Database install (public)
        #region and install (public)
        public short Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }
        /// <summary>
        /// Also raises the panel message name because DBStatusVM_PanelMainMessage reads through to
        /// whichever object is current.
        /// </summary>
        public DatabaseStatusViewModel DBStatusVM
        {
            get { return _dbStatusVM; }
            set
            {
                _dbStatusVM = value;
                RaisePropertyChanged("DBStatusVM");
                RaisePropertyChanged("DBStatusVM_PanelMainMessage");
            }
        }
        /// <summary>
        /// Passes through to the status view model's message but raises the change on this object,
        /// so bindings made against this view model refresh as well.
        /// </summary>
        public string DBStatusVM_PanelMainMessage
        {
            get { return _dbStatusVM.PanelMainMessage; }
            set
            {
                _dbStatusVM.PanelMainMessage = value;
                RaisePropertyChanged("DBStatusVM_PanelMainMessage");
            }
        }
        public bool ScheduleState
        {
            get { return _scheduleState; }
            set
            {
                _scheduleState = value;
                RaisePropertyChanged("ScheduleState");
            }
        }
        public string UpdateMode
        {
            get { return _updateMode; }
            set
            {
                _updateMode = value;
                RaisePropertyChanged("UpdateMode");
            }
        }
        public bool IsInstalled
        {
            get { return _isInstalled; }
            set
            {
                _isInstalled = value;
                RaisePropertyChanged("IsInstalled");
                RaisePropertyChanged("IsInstalledDisplay");
            }
        }
        public string IsInstalledDisplay
        {
            get
            {
                if (!_isInstalled)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                return LanguageManager.GetLanguageString("KeyYes");
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
        #endregion // ... and install (public)
        #region and standard/common (public)
        /// <summary>
        /// Created on first access and reused afterwards. Executing it opens the property editor
        /// the same way OpenProperties does.
        /// </summary>
        public DelegateCommand DBPropertiesCommand
        {
            get
            {
                if (_dbPropertiesCommand == null)
                {
                    _dbPropertiesCommand = new DelegateCommand(ShowDBEditableProperties);
                }
                return _dbPropertiesCommand;
            }
        }
        /// <summary>
        /// Resolves the service from the dependency factory only if the constructor did not receive
        /// one from the parent.
        /// </summary>
        private IDataLayerService _dataLayer
        {
            get
            {
                if (__dataLayer == null)
                {
                    __dataLayer = Helper.DependencyFactory.Resolve<IDataLayerService>();
                }
                return __dataLayer;
            }
        }
        public IDataLayerService DataLayer { get { return _dataLayer; } }
        #endregion and standard/common (public)
        #region quick updates
        public bool IsInitialising
        {
            get { return _isInitialising; }
            set
            {
                _isInitialising = value;
                RaisePropertyChanged("IsInitialising");
            }
        }
        public bool ShowNoDBUpdatesMessage
        {
            get { return _showNoDBUpdatesMessage; }
            set
            {
                _showNoDBUpdatesMessage = value;
                RaisePropertyChanged("ShowNoDBUpdatesMessage");
            }
        }
        public bool ShowNoDBInstalledMessage
        {
            get { return _showNoDBInstalledMessage; }
            set
            {
                _showNoDBInstalledMessage = value;
                RaisePropertyChanged("ShowNoDBInstalledMessage");
            }
        }
        public DBStatusEnum DBStatus
        {
            get { return _dbStatus; }
            set
            {
                _dbStatus = value;
                RaisePropertyChanged("DBStatus");
            }
        }
        /// <summary>
        /// While the stored value is UNDEFINED, the getter maps DBStatus to a visual state.
        /// DeduceDBStatus resets it to UNDEFINED on each status message. Only the error branch or
        /// ShowStatus then set it explicitly.
        /// </summary>
        public DBStatusVisualStateEnum DBStatus_VisualState
        {
            get
            {
                if (_dbStatus_VisualState == DBStatusVisualStateEnum.UNDEFINED)
                {
                    return Deduce_DBStatus_VisualState_FromDBStatus();
                }
                else
                {
                    return _dbStatus_VisualState;
                }
            }
            set
            {
                _dbStatus_VisualState = value;
                RaisePropertyChanged("DBStatus_VisualState");
            }
        }
        /// <summary>
        /// Created on first access with this instance as owner. HandleDBStatusChange hands
        /// user-data statuses to it instead of processing them here.
        /// </summary>
        public UserDataManager UserDataManagerViewModel
        {
            get
            {
                if (_userDataManagerViewModel == null)
                {
                    UserDataManagerViewModel = new UserDataManager(this);
                }
                return _userDataManagerViewModel;
            }
            set
            {
                _userDataManagerViewModel = value;
            }
        }
        /// <summary>
        /// Stay null until GetUDVNames fills them. That method fetches each list only while it is
        /// still null.
        /// </summary>
        public List<string> UDVItemNames { get; set; }
        public List<string> UDVImportItemNames { get; set; }
        /// <summary>
        /// Built in the constructor. It can execute only for a non-null, non-empty selection of
        /// quick-update rows.
        /// </summary>
        public EVVOTIA.V5.Shared.UI.BaseVM.Command.RelayCommand<ObservableCollection<object>> InstallUpdateCommand { get; set; }
        #endregion // quick updates
        #endregion // .. Properties ..
        #region .. Methods ..
        /// <summary>
        /// True only once quick updates have been loaded into QuickUpdates and the local state is
        /// NOTRUNNING. Because it is computed, NotifyCanInstall must be called after every change
        /// to either input.
        /// </summary>
        public bool CanInstall
        {
            get
            {
                return (QuickUpdates != null && DBCurrentState == DBState.NOTRUNNING);
            }
        }
        public DatabaseStatus CurrentDBStatus { get { return _currentDBStatus; } }
        #region   - Database Lifecycle -
        public DatabaseInfo Info
        {
            get
            {
                return _config.DatabaseInfo;
            }
        }
        /// <summary>
        /// Raises both mode texts as well, since they show UNAVAILABLE while this is false.
        /// </summary>
        public bool UpdatesAvailable
        {
            get
            {
                return _updatesAvailable;
            }
            set
            {
                _updatesAvailable = value;
                RaisePropertyChanged("UpdatesAvailable");
                RaisePropertyChanged("InstallModeText");
                RaisePropertyChanged("DownloadModeText");
            }
        }
        /// <summary>
        /// Fields are mostly written directly, so few change notifications fire during
        /// construction. The order matters: _dbCode must be set before Initialize_Schedules passes
        /// it to each ScheduleViewModel, and the type and country must be set before Description
        /// computes its fallback.
        /// </summary>
        public DatabaseViewModel(DatabaseConfiguration config, DatabaseHandlerViewModel parent)
        {
            _config = config;
            _parent = parent;
            _isServiceConnected = _parent.IsServiceConnected();
            __dataLayer = parent.DataService;
            Initialize_Priority();
            _premark = _config.Premark;
            _archiveFiles = _config.ArchiveFiles;
            // A configuration without a country gives an empty code, so Country translates an
            // empty string.
            _countryCode = _config.DatabaseInfo.Country == null ? string.Empty : _config.DatabaseInfo.Country.EvvotiaCode;
            _databaseType = _config.DatabaseInfo.Type;
            _dbCode = _config.DatabaseInfo.Code;
            _dbStatusVM = new DatabaseStatusViewModel(_config.DatabaseInfo.Code);
            Initialize_Schedules();
            _dbOnly = DatabaseConfiguration.DatabaseInstallType.DBOnly == _config.InstallType;
            _useWeeklyDBUpdate = DatabaseConfiguration.DatabaseUpdateType.Weekly == _config.UpdateType;
            _isVolumeDB = _config.DatabaseInfo.IsVolumes;
            _applyVolumes = _config.ApplyVolumesUpdates;
            // An empty stored description is filled with the computed type-and-country text, so
            // the configuration carries it when it is next saved. Otherwise the stored text is
            // pushed into this view model.
            if (string.IsNullOrEmpty(_config.DatabaseInfo.Description))
            {
                _config.DatabaseInfo.Description = Description;
            }
            else Description = _config.DatabaseInfo.Description;
            if (EVVOTIA.V5.Shared.Model.DatabaseType.JE == _config.DatabaseInfo.Type) // volume/restriction applies only to Japan database, irrespective of database being volume database or not
            {
                ApplyVolumesVisibility = Visibility.Visible;
            }
            else
            {
                ApplyVolumesVisibility = Visibility.Collapsed;
            }

            // The command passes the selected items to InstallUpdate. Its can-execute check
            // rejects null or empty selections.
            InstallUpdateCommand = new EVVOTIA.V5.Shared.UI.BaseVM.Command.RelayCommand<ObservableCollection<object>>(this.InstallUpdate, o => o != null && o.Any());
        }
        /// <summary>
        /// Copies settings from another instance through the public setters, so notifications and
        /// display lists update. The configuration, the schedule collections, ResearchLevels and
        /// the mode map are shared by reference, not duplicated. MapScheduleTypeMode is assigned
        /// after the modes, so the modes end up as the source map's entries.
        /// </summary>
        public void CopyFrom(DatabaseViewModel src)
        {
            _config = src.Config;
            InstallMode = src.InstallMode;
            DownloadMode = src.DownloadMode;
            LSTSchedulesDownload = src.LSTSchedulesDownload;
            LSTSchedulesInstall = src.LSTSchedulesInstall;
            PreMark = src.PreMark;
            ArchiveFiles = src.ArchiveFiles;
            ResearchLevels = src.ResearchLevels;
            UseWeeklyDBUpdate = src.UseWeeklyDBUpdate;
            DBOnly = src.DBOnly;
            DBSchedulePriority = src.DBSchedulePriority;
            MapScheduleTypeMode = src.MapScheduleTypeMode;
            IsVolumeDB = src.IsVolumeDB;
            ApplyVolumes = src.ApplyVolumes;
            ApplyVolumesVisibility = src.ApplyVolumesVisibility;
            Description = src.Description;
            NotifyCanInstall();
        }
        /// <summary>
        /// Marks an installed database as UPTODATE without checking for pending updates. The next
        /// status message runs DeduceDBStatus, which can change that.
        /// </summary>
        public void CopyFrom(bool srcIsInstalled, bool srcUpdatesAvailable)
        {
            IsInstalled = srcIsInstalled;
            DBStatus = IsInstalled ? DBStatusEnum.UPTODATE : DBStatusEnum.NOTINSTALLED;
            UpdatesAvailable = srcUpdatesAvailable;
            NotifyCanInstall();
        }
        /// <summary>
        /// Three outcomes. Not installed shows the no-database message and fetches nothing. An
        /// already loaded list only re-raises QuickUpdates. Otherwise the updates are fetched on a
        /// background task. No scheduler is passed to the continuation. Reading result.Result there
        /// rethrows any fetch failure as an AggregateException.
        /// </summary>
        public void LoadQuickUpdates()
        {
            if (!IsInstalled)
            {
                ShowNoDBInstalledMessage = true;
                return;
            }
            ShowNoDBInstalledMessage = false;
            if (__databaseUpdates != null && __databaseUpdates.Count > 0)
            {
                // The refresh is skipped while updates are being installed and before any status
                // has arrived. In those cases nothing is raised, though the method still returns
                // without fetching.
                if (_currentDBStatus != null && _currentDBStatus.State != DatabaseUpdateState.InstallingUpdates)
                {
                    RaisePropertyChanged("QuickUpdates");
                }
                return;
            }

            IsInitialising = true;
            ShowNoDBUpdatesMessage = false;
            Task.Factory.StartNew(() => _dataLayer.GetDatabaseUpdates(_config.DatabaseInfo))
                        .ContinueWith((result) =>
                        {
                            HandleQuickUpdates(result.Result);
                        });

        }
        /// <summary>
        /// Merges fetched updates into the master list. Rows are mapped, ordered by timestamp, then
        /// filtered against existing rows by file name (case-insensitive) and exact timestamp. For
        /// example, an existing "A.DBS" at 10:00 blocks an incoming "a.dbs" at 10:00, but "a.dbs"
        /// at 11:00 is added. A null or empty result returns before IsInitialising is cleared.
        /// </summary>
        public void HandleQuickUpdates(List<DatabaseUpdate> quickUpdates)
        {
            ShowNoDBUpdatesMessage = quickUpdates == null || !(quickUpdates.Count > 0);
            if (ShowNoDBUpdatesMessage)
            {
                App.Logger.InfoFormat("# Quick Updates ------------------------------ NULL/EMPTY - {0}", DBCode);
                return;
            }
            IsInitialising = false;
            var mappedUpdates = quickUpdates.Select(item => new QuickUpdateViewModel
            {
                StatusUpdateDate = item.FileInfo.Timestamp,
                Make = item.Make,
                Description = item.Description,
                FileName = item.FileInfo.Filename,
                QUStatus = item.IsInstalled ? Enums.QUStatusEnum.INSTALLED : Enums.QUStatusEnum.NOTINSTALLED,
                Model = item.Model,
                Country = item.Country.Name
            });

            // The mapped rows are materialized into a list first, so every later enumeration of
            // the ordered query yields the same objects. A status set on one of them here is still
            // present when it is added.
            var updates_OrderedByStatusUpdateDate = new List<QuickUpdateViewModel>(mappedUpdates).OrderBy(qu => qu.StatusUpdateDate);
            using (var lk = TimedLock.Lock(_lock, TimeSpan.FromSeconds(5)))
            {
                // This query is deferred. It checks against __databaseUpdates each time it is
                // enumerated, which happens in the install-status lookup below and again in
                // AddRange, both inside the lock.
                var updates_ToBeAdded = updates_OrderedByStatusUpdateDate.Where(qu => !__databaseUpdates.Exists(cQU => qu.FileName.Equals(cQU.FileName, StringComparison.OrdinalIgnoreCase) && qu.StatusUpdateDate.Equals(cQU.StatusUpdateDate)));

                // While an update is installing, the row for that file gets its status. Existing
                // rows are searched first. If none match, the incoming rows are searched, which
                // covers a timestamp that changed for the file being installed. The status is set
                // only when exactly one row matches.
                if (_currentDBStatus != null && _currentDBStatus.State == DatabaseUpdateState.InstallingUpdates
                    && _currentDBStatus.Update != null && _currentDBStatus.Update.FileInfo != null)
                {
                    var updates_WithoutTimestamp = __databaseUpdates.Where(qu => _currentDBStatus.Update.FileInfo.Compare(qu.FileName, qu.StatusUpdateDate));

                    // Check for empty list, meaning there has been an update for QU timestamp from the CURRENTLY Installing QU Status.
                    if (updates_WithoutTimestamp == null || updates_WithoutTimestamp.Count() == 0)
                    {
                        updates_WithoutTimestamp = updates_ToBeAdded.Where(qu => _currentDBStatus.Update.FileInfo.Compare(qu.FileName, qu.StatusUpdateDate));
                    }

                    if (updates_WithoutTimestamp != null && updates_WithoutTimestamp.Count() == 1)
                    {
                        // Inside this branch the state is always InstallingUpdates, so the first
                        // arm applies and the row becomes INSTALLING.
                        updates_WithoutTimestamp.First().QUStatus = _currentDBStatus.State == DatabaseUpdateState.InstallingUpdates ? Enums.QUStatusEnum.INSTALLING :
                                                                   _currentDBStatus.State == DatabaseUpdateState.UpdateInstalled ? Enums.QUStatusEnum.INSTALLED :
                                                                   _currentDBStatus.Update.IsInstalled ?
                                                                   Enums.QUStatusEnum.INSTALLED : Enums.QUStatusEnum.NOTINSTALLED;
                    }
                }

                // An empty master list is replaced by a fresh list built from the new rows. A
                // non-empty one is extended in place.
                if (__databaseUpdates.Count > 0)
                {
                    __databaseUpdates.AddRange(updates_ToBeAdded);
                }
                else __databaseUpdates = new List<QuickUpdateViewModel>(updates_ToBeAdded);
            }
            App.Logger.InfoFormat("# Quick Updates ------------------------------ {0} - {1}", __databaseUpdates.Count, DBCode);
            // BindingList wraps the master list instead of copying it, so later adds through
            // QuickUpdates also land in __databaseUpdates.
            QuickUpdates = new BindingList<QuickUpdateViewModel>(__databaseUpdates);
            NotifyCanInstall();
        }
        /// <summary>
        /// Applies a Database record partially. Null dates keep their current values, and
        /// IsInstalled only changes from false to true here. A DB-only install that has no update
        /// date yet saves its configuration. That save is started without waiting for it.
        /// </summary>
        public void UpdateDatabaseInstallStatus(Database item)
        {
            if (item == null)
            {
                return;
            }
            if (item.LastInstalledUpdateDate != null)
            {
                LastInstalledUpdateDate = item.LastInstalledUpdateDate;
            }
            if (item.DatabaseDate != null)
            {
                DBDate = item.DatabaseDate;
            }
            if (item.DatabaseCutOffDate != null)
            {
                CutOffDate = item.DatabaseCutOffDate;
            }
            if (!IsInstalled && item.IsInstalled)
            {
                IsInstalled = item.IsInstalled;
                DBStatus = DBStatusEnum.UPTODATE;
                if (DBOnly)
                {
                    // For database only install, update the setting if not performed
                    if (LastInstalledUpdateDate == null)
                    {
                        _dataLayer.SaveDatabaseConfigurationAsync(_config);
                    }
                }
            }
            UpdatesAvailable = item.UpdatesAvailable;
            NotifyCanInstall();
        }
        public void HandleDBStatusChange(Message message)
        {
            message.HandledStatus = MessageHandledStatus.Todo;
            if (message.Payload == null)
            {
                _dbStatusVM.ShowProgress = Visibility.Collapsed;
                DBStatusVM_PanelMainMessage = string.Empty;
                _dbStatusVM.ProgressContainerBackground = _dbStatusVM.ProgressCellIdleBrush;
                return;
            }
            var status = message.Payload as DatabaseStatus;
            if (status == null)
            {
                return;
            }
            if (status.IsUserData())
            {
                UserDataManagerViewModel.HandleDatabaseUpdateState(status);
                return;
            }
            _currentDBStatus = status;
            App.Logger.InfoFormat("HandleDBStatusChange entering. {0} Previous State: {1}, {2}, Current State {3} - Is Installed: {4}",
                _currentDBStatus.Database.DatabaseInfo.Code,
                DBCurrentState,
                _currentDBStatus.Update != null && _currentDBStatus.Update.FileInfo != null ? _currentDBStatus.Update.FileInfo.Filename : "NoFileInfo",
                _currentDBStatus.State,
                _currentDBStatus.Database.IsInstalled.ToString());

            // The previous state is captured before it is overwritten, because ResetStoppingState
            // acts only if Stop had set STOPPING before this message.
            DBState prevState = this.DBCurrentState;
            // Only the two stopping states give NOTRUNNING. Every other state gives RUNNING,
            // including Waiting and Installed.
            this.DBCurrentState = (_currentDBStatus.State == DatabaseUpdateState.DownloadStopping || _currentDBStatus.State == DatabaseUpdateState.InstallStopping) ? DBState.NOTRUNNING : DBState.RUNNING;

            // The order matters. DeduceDBStatus reads the IsInstalled value set by
            // UpdateDatabaseInstallStatus. UpdateQuickUpdateFileStatus picks the _currentDBUpdate
            // row that the error branch below may mark as ERROR.
            UpdateDatabaseInstallStatus(_currentDBStatus.Database);
            DeduceDBStatus();
            UpdateQuickUpdateFileStatus();

            DBStatusVM.HasError = _currentDBStatus.HasError;

            // When the update is null, rely on the status message returned from the status.
            if (DBStatusVM.HasError)
            {
                var sm = EVVOTIA.V5.DataUpdate.Shared.StatusMessage.Resolve(_currentDBStatus);
                HideStatus(_notificationManager.GetNotificationText(sm.Id, UISettings.ISOLanguage, sm.Parameters), _dbStatusVM.ProgressCellIdleBrush);
                this.DBCurrentState = DBState.NOTRUNNING;

                if (_currentDBStatus.State == DatabaseUpdateState.Premarking || _currentDBStatus.Update != null)
                {
                    DBStatus = DBStatusEnum.WARNING;
                    DBStatus_VisualState = DBStatusVisualStateEnum.IN_WARNING;
                    if (_currentDBStatus.Update != null)
                    {
                        UpdateQuickUpdateFileStatus_SetToError();
                    }
                }
                else
                {
                    DBStatus = DBStatusEnum.ERROR;
                    DBStatus_VisualState = DBStatusVisualStateEnum.IN_ERROR;
                }

                App.Logger.InfoFormat("HandleDBStatusChange() - State Has Errors: {2}. DBCode = {0} - UpdateFilename= {1}",
                    _currentDBStatus.Database.DatabaseInfo.Code,
                    _currentDBStatus.Update == null || _currentDBStatus.Update.FileInfo == null ? "No file" : _currentDBStatus.Update.FileInfo.Filename,
                    _currentDBStatus.State.ToString());
            }
            else
                switch (_currentDBStatus.State)
                {
                    // During a download, an uninstalled database is explicitly kept as
                    // NOTINSTALLED, overriding whatever DeduceDBStatus chose.
                    case DatabaseUpdateState.Downloading:
                        ShowStatus(LanguageManager.GetLanguageString("KeyDownloadingDB"));
                        if (!IsInstalled)
                        {
                            DBStatus = DBStatusEnum.NOTINSTALLED; // Indicate not installed during a download
                        }
                        break;
                    // A full install clears the quick-update rows. After Installed, the next load
                    // then fetches them fresh instead of reusing the old list.
                    case DatabaseUpdateState.Installing:
                        ShowStatus(LanguageManager.GetLanguageString("KeyInstallingDB"));
                        IsInstalled = false;
                        ClearDBUpdates();
                        DBStatus = DBStatusEnum.NOTINSTALLED; // Indicate not installed during an initialisation
                        break;
                    // ResetDBUpdates reloads the quick updates only when this row is selected.
                    // Since the list was cleared during Installing, that load does a real fetch.
                    case DatabaseUpdateState.Installed:
                        HideStatus(string.Empty, _dbStatusVM.ProgressCellIdleBrush);
                        IsInstalled = true;
                        ResetDBUpdates();
                        break;
                    case DatabaseUpdateState.Uninstalling:
                        ShowStatus(LanguageManager.GetLanguageString("KeyUninstallingDB"));
                        ClearDBUpdates();
                        break;
                    // After uninstalling, the install mode goes back to NONE in both the property
                    // and the map. It is saved as Manual only if the configuration has an install
                    // schedule.
                    case DatabaseUpdateState.Uninstalled:
                        HideStatus(string.Empty, _dbStatusVM.ProgressCellIdleBrush);
                        IsInstalled = false;
                        DBStatus = DBStatusEnum.NOTINSTALLED;
                        LastInstalledUpdateDate = null;
                        //Remove the install schedule from the database dictionary by default
                        InstallMode = Enums.ScheduleMode.NONE;
                        _mapScheduleTypeMode[Enums.ScheduleType.INSTALL] = Enums.ScheduleMode.NONE;
                        if (_config.InstallSchedule != null)
                        {
                            _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Manual;
                            this._dataLayer.SaveDatabaseConfigurationAsync(this._config);
                        }

                        break;
                    case DatabaseUpdateState.DownloadingUpdates:
                        ShowStatus(LanguageManager.GetLanguageString("KeyDownloadingUpdates"));
                        break;
                    case DatabaseUpdateState.InstallingUpdates:
                        // This case reads Update.FileInfo without a null check, so an
                        // InstallingUpdates status must carry the file. The text shows that file
                        // name and the number of updates still to install.
                        ShowStatus(string.Format(LanguageManager.GetLanguageString("KeyInstallingAndRemaining"), _currentDBStatus.Update.FileInfo.Filename, _currentDBStatus.UpdatesToInstall.ToString()));
                        break;
                    // Clears the stopping visuals only when the previous state was STOPPING, so a
                    // normal completed update leaves the panel as it is.
                    case DatabaseUpdateState.UpdateInstalled:
                        ResetStoppingState(prevState);
                        break;
                    case DatabaseUpdateState.Premarking:
                        ShowStatus(LanguageManager.GetLanguageString("KeyPremarkingDB"));
                        break;
                    case DatabaseUpdateState.DownloadStopping:
                    case DatabaseUpdateState.InstallStopping:
                        ResetStoppingState(prevState);
                        HideStatus(string.Empty, _dbStatusVM.ProgressCellIdleBrush);
                        break;
                    // The panel is cleared only when both modes are NONE. Otherwise the current
                    // message, such as the pending text set by Play or SaveConfig, stays visible
                    // while waiting.
                    case DatabaseUpdateState.Waiting:
                    default:
                        if ((Enums.ScheduleMode.NONE == InstallMode) && (DownloadMode == Enums.ScheduleMode.NONE))
                        {
                            HideStatus(string.Empty, _dbStatusVM.ProgressCellIdleBrush);
                        }
                        break;
                }

            // Runs on every status except null, non-status and user-data payloads, so the parent's
            // buttons follow the new run state.
            _parent.SetStartStopButtonStatus();
            _parent.SetManualActionButtonState();
            NotifyCanInstall();
            RaisePropertyChanged("DBStatus_VisualState");
            App.Logger.Info("HandleDBStatusChange exiting...");
        }
        #region HandleDBStatusChange support methods
        /// <summary>
        /// Resets the visual state to UNDEFINED so it is derived again, then sets the status from
        /// install state and pending count. For example, installed with 3 updates to install gives
        /// INSTALLEDBUTNOTUPTODATE, and installed with 0 gives UPTODATE.
        /// </summary>
        private void DeduceDBStatus()
        {
            DBStatus_VisualState = DBStatusVisualStateEnum.UNDEFINED;
            if (!IsInstalled)
            {
                DBStatus = DBStatusEnum.NOTINSTALLED;
            }
            else
            {
                if (_currentDBStatus.UpdatesToInstall > 0)
                {
                    DBStatus = DBStatusEnum.INSTALLEDBUTNOTUPTODATE;
                }
                else
                {
                    DBStatus = DBStatusEnum.UPTODATE;
                }
            }
        }
        /// <summary>
        /// Acts only when Stop had set STOPPING before this status. It hides the stopping
        /// indicator. If the install mode is continuous, it also turns the install schedule back to
        /// Manual and saves it. This path expects _config.InstallSchedule to exist.
        /// </summary>
        private void ResetStoppingState(DBState previousDBState)
        {
            if (DBState.STOPPING != previousDBState)
            {
                return;
            }
            DBStatusVM.IsStopping = Visibility.Collapsed;
            DBStatusVM.ShowStoppingAnimation = false;
            if (Enums.ScheduleMode.CONTINUOUS != InstallMode)
            {
                return;
            }
            // Remove the install schedule from the database dictionary
            InstallMode = Enums.ScheduleMode.NONE;
            _mapScheduleTypeMode[Enums.ScheduleType.INSTALL] = Enums.ScheduleMode.NONE;
            _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Manual;
            this._dataLayer.SaveDatabaseConfigurationAsync(_config);
        }
        #endregion
        /// <summary>
        /// Reloads only for the selected row. Unselected rows load when LoadQuickUpdates is next
        /// called for them.
        /// </summary>
        public void ResetDBUpdates()
        {
            if (IsSelected)
            {
                LoadQuickUpdates();
            }
        }
        /// <summary>
        /// Needs a working channel and a passing service status check from the parent. The editor
        /// window is looked up as an application resource keyed by the editor view model's type,
        /// and nothing opens if no such resource exists. The argument is not used.
        /// </summary>
        public void ShowDBEditableProperties(object record)
        {
            if (!_dataLayer.IsChannelStateOK())
            {
                StylesManager.ShowNotification<Window>(null, (int)NotificationCodes.ConnectionEstablishmentFailure, null, "", false);
                return;
            }
            if (!_parent.CheckServiceStatus())
            {
                return;
            }
            var propertyEditorVM = new DatabasePropertyEditorViewModel(this);
            var window = Application.Current.TryFindResource(propertyEditorVM.GetType()) as Window;
            if (window != null)
            {
                StylesManager.Show<DatabasePropertyEditorViewModel>(window, propertyEditorVM, true);
            }
        }
        /// <summary>
        /// Recolours the progress panel for Stop, Pause, Resume and Start payloads, and only while
        /// the panel shows a message. Stop and Pause save the current brush before switching.
        /// Resume or Start restore the saved brush and show progress again.
        /// </summary>
        public void HandleStopAndPause(Message message)
        {
            if (message.Payload == null)
            {
                return;
            }
            var status = message.Payload as string;

            if (!string.IsNullOrEmpty(_dbStatusVM.PanelMainMessage))
            {
                _dbStatusVM.ShowProgress = Visibility.Collapsed;
                _dbStatusVM.RaisePropertyChanged("InstallModeText");
                if (status.CompareTo("Stop") == 0)
                {
                    _prevProgressContainerBackground = _dbStatusVM.ProgressContainerBackground;
                    _dbStatusVM.ProgressContainerBackground = _dbStatusVM.StoppedBrush;
                }
                else if (status.CompareTo("Pause") == 0)
                {
                    _prevProgressContainerBackground = _dbStatusVM.ProgressContainerBackground;
                    _dbStatusVM.ProgressContainerBackground = _dbStatusVM.PausedBrush;
                }
                else if (status.CompareTo("Resume") == 0 || status.CompareTo("Start") == 0)
                {
                    _dbStatusVM.ProgressContainerBackground = _prevProgressContainerBackground;
                    _dbStatusVM.ShowProgress = Visibility.Visible;
                }
            }
            NotifyCanInstall();
        }
        /// <summary>
        /// Maps view-model state onto the configuration. Priority HIGH, MEDIUM and LOW become High,
        /// Medium and Low. Weekly becomes Weekly, otherwise Delta_Only. DB-only becomes DBOnly,
        /// otherwise Full. Modes CONTINUOUS, NONE and SCHEDULE become Trigger, Manual and Timer.
        /// The configuration is then saved without waiting for the save to finish.
        /// </summary>
        public void SaveConfig()
        {
            // Use existing properties
            _config.Premark = _premark;
            _config.ArchiveFiles = _archiveFiles;
            if (Enums.SchedulePriority.HIGH == _dbschedulePriority)
            {
                _config.Priority = DatabaseConfiguration.InstallPriority.High;
            }
            else if (Enums.SchedulePriority.MEDIUM == _dbschedulePriority)
            {
                _config.Priority = DatabaseConfiguration.InstallPriority.Medium;
            }
            else if (Enums.SchedulePriority.LOW == _dbschedulePriority)
            {
                _config.Priority = DatabaseConfiguration.InstallPriority.Low;
            }
            _config.DatabaseInfo.Description = Description;
            if (_useWeeklyDBUpdate)
            {
                _config.UpdateType = DatabaseConfiguration.DatabaseUpdateType.Weekly;
            }
            else
            {
                _config.UpdateType = DatabaseConfiguration.DatabaseUpdateType.Delta_Only;
            }
            if (_dbOnly)
            {
                _config.InstallType = DatabaseConfiguration.DatabaseInstallType.DBOnly;
            }
            else
            {
                _config.InstallType = DatabaseConfiguration.DatabaseInstallType.Full;
            }
            //Schedule update/download schedules
            if (_config.DownloadSchedule == null)
            {
                _config.DownloadSchedule = new ScheduleConfiguration();
            }
            if (Enums.ScheduleMode.CONTINUOUS == _downloadMode)
            {
                _config.DownloadSchedule.Type = ScheduleConfiguration.ScheduleType.Trigger;
            }
            else if (_downloadMode == Enums.ScheduleMode.NONE)
            {
                _config.DownloadSchedule.Type = ScheduleConfiguration.ScheduleType.Manual;
            }
            else if (_downloadMode == Enums.ScheduleMode.SCHEDULE)
            {
                _config.DownloadSchedule.Type = ScheduleConfiguration.ScheduleType.Timer;
            }
            if (_config.InstallSchedule == null)
            {
                _config.InstallSchedule = new ScheduleConfiguration();
            }
            // The install mode also sets the panel. Continuous shows the pending text on the
            // queued brush. Manual hides progress and goes idle. Timer clears the message without
            // changing progress visibility.
            if (Enums.ScheduleMode.CONTINUOUS == _installMode)
            {
                _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Trigger;
                DBStatusVM_PanelMainMessage = LanguageManager.GetLanguageString("KeyPending");
                _dbStatusVM.ProgressContainerBackground = _dbStatusVM.QueuedBrush;
            }
            else if (_installMode == Enums.ScheduleMode.NONE)
            {
                _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Manual;
                _dbStatusVM.ShowProgress = Visibility.Collapsed;
                DBStatusVM_PanelMainMessage = string.Empty;
                _dbStatusVM.ProgressContainerBackground = _dbStatusVM.ProgressCellIdleBrush;
            }
            else if (_installMode == Enums.ScheduleMode.SCHEDULE)
            {
                _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Timer;
                DBStatusVM_PanelMainMessage = string.Empty;
                _dbStatusVM.ProgressContainerBackground = _dbStatusVM.ProgressCellIdleBrush;
            }

            // Both schedule lists are rebuilt from the view models on every save. Each entry is
            // stamped with this machine's local time zone id at the time of saving.
            List<Schedule> downloadSchedules = new List<Schedule>();
            foreach (ScheduleViewModel item in _lstSchedulesDownload)
            {
                var schedule = new Schedule();
                schedule.Start = item.Start;
                schedule.End = item.End;
                schedule.TimeZoneId = TimeZoneInfo.Local.Id;
                downloadSchedules.Add(schedule);
            }
            _config.DownloadSchedule.Schedules = downloadSchedules;

            List<Schedule> installSchedules = new List<Schedule>();
            foreach (ScheduleViewModel item in _lstSchedulesInstall)
            {
                var schedule = new Schedule();
                schedule.Start = item.Start;
                schedule.End = item.End;
                schedule.TimeZoneId = TimeZoneInfo.Local.Id;
                installSchedules.Add(schedule);
            }
            _config.InstallSchedule.Schedules = installSchedules;

            // The id is set to the database code before saving. Play and Stop do the same before
            // their saves.
            _config.Id = _config.DatabaseInfo.Code;
            _config.ApplyVolumesUpdates = _applyVolumes;
            _dataLayer.SaveDatabaseConfigurationAsync(_config);
        }
        /// <summary>
        /// Does nothing while running. With a timed install schedule, it asks the service to start
        /// the install now. Otherwise it switches installs to continuous (Trigger), shows the
        /// pending text, and saves that configuration.
        /// </summary>
        public void Play()
        {
            if (DBState.RUNNING == DBCurrentState || _dataLayer == null)
            {
                return;
            }
            if (!_dataLayer.IsChannelStateOK())
            {
                StylesManager.ShowNotification<Window>(null, (int)NotificationCodes.ConnectionEstablishmentFailure, null, "", false);
                return;
            }

            // If in install schedule mode
            if (Enums.ScheduleMode.SCHEDULE == InstallMode)
            {
                _dataLayer.StartDatabaseInstall(_config.DatabaseInfo.Code);
            }
            else
            {
                if (_config.InstallSchedule == null)
                {
                    _config.InstallSchedule = new ScheduleConfiguration();
                }
                // Add the install schedule from the database dictionary by default
                InstallMode = Enums.ScheduleMode.CONTINUOUS;
                _mapScheduleTypeMode[Enums.ScheduleType.INSTALL] = Enums.ScheduleMode.CONTINUOUS;

                _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Trigger;
                DBStatusVM_PanelMainMessage = LanguageManager.GetLanguageString("KeyPending");
                _dbStatusVM.ProgressContainerBackground = _dbStatusVM.QueuedBrush;
                _config.Id = _config.DatabaseInfo.Code;
                this._dataLayer.SaveDatabaseConfigurationAsync(_config);
            }
            _parent.SetManualActionButtonState();
            _parent.SetStartStopButtonOnPlay();
            NotifyCanInstall();
            App.Logger.InfoFormat("----------> PLAY {0} ", DBCode);
        }
        /// <summary>
        /// Returns early when idle or already stopping, unless the install mode is continuous, so
        /// continuous mode can always be turned off. Continuous mode is reverted to Manual and
        /// saved. Otherwise a stop request is sent. In both cases the state becomes STOPPING and
        /// the stopping indicator stays until ResetStoppingState clears it on a later status.
        /// </summary>
        public void Stop()
        {
            if ((DBState.NOTRUNNING == DBCurrentState || DBState.STOPPING == DBCurrentState) && Enums.ScheduleMode.CONTINUOUS != InstallMode)
            {
                return;
            }
            if (_dataLayer != null && !_dataLayer.IsChannelStateOK())
            {
                StylesManager.ShowNotification<Window>(null, (int)NotificationCodes.ConnectionEstablishmentFailure, null, "", false);
                return;
            }

            if (Enums.ScheduleMode.CONTINUOUS == InstallMode)
            {
                if (_config.InstallSchedule == null)
                {
                    _config.InstallSchedule = new ScheduleConfiguration();
                }
                // Remove the install schedule from the database dictionary
                InstallMode = Enums.ScheduleMode.NONE;
                _mapScheduleTypeMode[Enums.ScheduleType.INSTALL] = Enums.ScheduleMode.NONE;

                _config.InstallSchedule.Type = ScheduleConfiguration.ScheduleType.Manual;
                _config.Id = _config.DatabaseInfo.Code;
                this._dataLayer.SaveDatabaseConfigurationAsync(_config);
            }
            else
            {
                _dataLayer.StopDatabaseInstall(_config.DatabaseInfo.Code);
            }
            DBCurrentState = DBState.STOPPING;
            UpdateUIOnStopping();
            NotifyCanInstall();
            UpdateUIOnStopped();
            App.Logger.InfoFormat("----------> STOP {0} ", DBCode);
        }
        /// <summary>
        /// Sends the uninstall request and refreshes the buttons. The row itself changes only when
        /// the Uninstalling and Uninstalled statuses arrive in HandleDBStatusChange.
        /// </summary>
        public void Uninstall(bool backupUserData)
        {
            _dataLayer.UninstallDatabase(_config.DatabaseInfo.Code, backupUserData);
            _parent.SetStartStopButtonOnPlay();
            _parent.SetManualActionButtonState();
            NotifyCanInstall();
            App.Logger.InfoFormat("----------> UNINSTALL {0} ", DBCode);
        }
        /// <summary>
        /// Unlike UpdateDatabaseInstallStatus, this copies every field as given. Null dates clear
        /// the stored ones, and IsInstalled may change in either direction.
        /// </summary>
        public void Update(Database dbToUpdate)
        {
            DBDate = dbToUpdate.DatabaseDate;
            CutOffDate = dbToUpdate.DatabaseCutOffDate;
            IsInstalled = dbToUpdate.IsInstalled;
            LastInstalledUpdateDate = dbToUpdate.LastInstalledUpdateDate;
            UpdatesAvailable = dbToUpdate.UpdatesAvailable;
        }
        #endregion // - Database Lifecycle -
        #region   - Database Install -
        /// <summary>
        /// Scans a folder, then its subfolder named after DBCode, then that folder's subfolder of
        /// the same name, for as long as each exists. For example, with code ABC, if "D:\in" and
        /// "D:\in\ABC" exist but "D:\in\ABC\ABC" does not, matches from two levels are returned. A
        /// missing start path gives an empty list.
        /// </summary>
        public List<string> GetDatabaseFiles(string path)
        {
            List<string> databaseFiles = new List<string>();
            while (Directory.Exists(path))
            {
                databaseFiles.AddRange(Directory.EnumerateFiles(path).Where(s => Path.GetFileNameWithoutExtension(s).Equals(DatabaseInstallFilename, StringComparison.OrdinalIgnoreCase) ||
                    Path.GetExtension(s).Equals(DatabaseInstallLicenceFileExtension, StringComparison.OrdinalIgnoreCase) ||
                    Path.GetExtension(s).Equals(DatabaseFileExtension, StringComparison.OrdinalIgnoreCase)));
                path = Path.Combine(path, DBCode);
            }
            return databaseFiles;
        }
        /// <summary>
        /// A file named after the code with the database extension (code ABC gives "ABC.DBS") is
        /// accepted with no further checks. Otherwise the list needs at least one licence file and
        /// the control file. The decoded control file must also hold the expected marker text at
        /// byte offset 11.
        /// </summary>
        public bool ValidateDatabaseFiles(IEnumerable<string> databaseFiles)
        {
            if (!databaseFiles.Any(f => Path.GetFileName(f).Equals(Path.ChangeExtension(DBCode, DatabaseFileExtension), StringComparison.OrdinalIgnoreCase)))
            {
                if (!databaseFiles.Any(f => Path.GetExtension(f).Equals(DatabaseInstallLicenceFileExtension, StringComparison.OrdinalIgnoreCase)))
                {
                    App.Logger.ErrorFormat("Unable to find any {0} files in the database file list", DatabaseInstallLicenceFileExtension);
                    return false;
                }

                var controlFile = databaseFiles.FirstOrDefault(f => Path.GetFileName(f).Equals(DatabaseInstallControlFilename, StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(controlFile))
                {
                    App.Logger.ErrorFormat("Unable to find a control file ({0}) in the database file list", DatabaseInstallControlFilename);
                    return false;
                }

                // The key starts from a fixed ASCII string, and the upper-cased code overwrites
                // its first bytes. The code must be no longer than that string, or CopyTo throws
                // ArgumentException.
                byte[] key = Encoding.ASCII.GetBytes("<XOR_KEY>");
                Encoding.ASCII.GetBytes(DBCode.ToUpper()).CopyTo(key, 0);

                byte[] bytes = File.ReadAllBytes(controlFile);
                // Repeating-key XOR applied in place. The reset index wraps at the key length, so
                // with an 8-byte key, byte 8 uses key[0] and byte 9 uses key[1].
                for (int index = 0, reset = 0; index < bytes.Length; index++, reset++)
                {
                    if (reset == key.Length)
                    {
                        reset = 0;
                    }
                    bytes[index] ^= key[reset];
                }

                const string controlFileDatabaseType = "EVVOTIA V3 DATABASE";
                // Reads exactly the marker's length in bytes from offset 11. A control file
                // shorter than 11 plus that length makes GetString throw
                // ArgumentOutOfRangeException.
                string databaseType = Encoding.ASCII.GetString(bytes, 11, controlFileDatabaseType.Length);
                if (!databaseType.Equals(controlFileDatabaseType))
                {
                    App.Logger.ErrorFormat("Unable to decrypt the control file ({0}) in the database file list", DatabaseInstallControlFilename);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Uploads files one at a time and shows a countdown. With 3 files the panel reads 3, then
        /// 2, then 1, and after the third upload it is hidden and the state returns to NOTRUNNING.
        /// Continuations run on the calling synchronization context. The returned value is false on
        /// every path, and per-file results go only to the log.
        /// </summary>
        public async Task<bool> UploadToServer(IEnumerable<string> uploadFiles, FileType fileType)
        {
            int uploadCount = uploadFiles.Count();
            if (uploadCount > 0)
            {
                DBCurrentState = DBState.RUNNING;
                ShowStatus(string.Format(LanguageManager.GetLanguageString("KeyUploadingFilesAndRemaining"), uploadCount));
                foreach (var uploadFile in uploadFiles)
                {
                    await DataLayer.UploadFileAsync(fileType, uploadFile, DBCode).ContinueWith(task =>
                    {
                        // task.Result rethrows if that upload faulted, so a failed upload task
                        // stops the countdown at that point.
                        App.Logger.Info(string.Format("File {0} upload {1}", uploadFile, (task.Result ? "succeeded" : "failed")));
                        if (--uploadCount > 0)
                        {
                            ShowStatus(string.Format(LanguageManager.GetLanguageString("KeyUploadingFilesAndRemaining"), uploadCount));
                        }
                        else
                        {
                            this.HideStatus(string.Empty, _dbStatusVM.ProgressCellIdleBrush);
                            DBCurrentState = DBState.NOTRUNNING;
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Shared idle reset. It hides progress and sets the given message and brush. Callers pass
        /// an empty message to clear the panel, or an error text to keep it visible.
        /// </summary>
        private void HideStatus(string message, LinearGradientBrush backgroundBrush)
        {
            DBStatusVM.ShowProgress = Visibility.Collapsed;
            DBStatusVM_PanelMainMessage = message;
            DBStatusVM.ProgressContainerBackground = backgroundBrush;
        }
        /// <summary>
        /// Also forces the INTERMEDIATE visual state. That overrides the derived state until the
        /// next DeduceDBStatus resets it.
        /// </summary>
        private void ShowStatus(string message)
        {
            DBStatusVM.ShowProgress = Visibility.Visible;
            DBStatusVM_PanelMainMessage = message;
            DBStatus_VisualState = DBStatusVisualStateEnum.INTERMEDIATE;
        }
        #endregion // - Database Install -
        #region   - Quick Updates -
        /// <summary>
        /// Fills both name lists. Each list is fetched only while it is still null, and the calling
        /// thread blocks on Wait until the fetch returns. An empty result falls back to a single
        /// translated name. A database that is not installed, or a volume database, always gets the
        /// fallback for both lists.
        /// </summary>
        public void GetUDVNames()
        {
            if (IsInstalled && !Config.DatabaseInfo.IsVolumes)
            {
                List<string> udvItemTask = new List<string>();
                List<string> udvImportItemTask = new List<string>();
                int count = 0;
                if (UDVItemNames == null)
                {
                    var udvItem = Task.Run(() => GetUDVItemNames());
                    udvItem.Wait();
                    udvItemTask = udvItem.Result;
                    if (udvItemTask != null && udvItemTask.Any())
                    {
                        UDVItemNames = udvItemTask;
                    }
                    else UDVItemNames = new List<string> { LanguageManager.GetLanguageString("KeyName") };
                }
                if (UDVImportItemNames == null)
                {
                    var udvImportItem = Task.Run(() => GetUDVImportItemNames());
                    udvImportItem.Wait();
                    udvImportItemTask = udvImportItem.Result;
                    if (udvImportItemTask != null && udvImportItemTask.Any())
                    {
                        UDVImportItemNames = new List<string>();
                        int i = 0;
                        string tempStr = string.Empty;
                        // Items at positions 2, 3 and 4 are joined with spaces into one entry, and
                        // every other item becomes its own entry. For example, a, b, c, d, e, f
                        // give "a", "b", "c d e", "f".
                        foreach (var item in udvImportItemTask)
                        {
                            switch (i)
                            {
                                case 2: tempStr = item; i++; break;
                                case 3: tempStr = tempStr + " " + item; i++; break;
                                case 4: tempStr = tempStr + " " + item;
                                    UDVImportItemNames.Add(tempStr);
                                    count++;
                                    i++; break;
                                default:
                                    tempStr = item;
                                    UDVImportItemNames.Add(tempStr);
                                    count++;
                                    i++;
                                    break;
                            }
                        }
                    }
                    else UDVImportItemNames = new List<string> { LanguageManager.GetLanguageString("KeyName") };
                }

            }
            else
            {
                UDVItemNames = new List<string> { LanguageManager.GetLanguageString("KeyName") };
                UDVImportItemNames = new List<string> { LanguageManager.GetLanguageString("KeyName") };
            }
        }
        /// <summary>
        /// Both fetchers run the data layer call on the thread pool. GetUDVNames waits on them
        /// synchronously.
        /// </summary>
        private async Task<List<string>> GetUDVItemNames()
        {
            return await Task.Run(() => DataLayer.GetUDVItemNamesAsync(this.Config.DatabaseInfo));
        }
        private async Task<List<string>> GetUDVImportItemNames()
        {
            return await Task.Run(() => DataLayer.GetUDVImportItemNamesAsync(this.Config.DatabaseInfo));
        }
        /// <summary>
        /// Emptying the master list makes the next LoadQuickUpdates fetch again instead of only
        /// re-raising QuickUpdates.
        /// </summary>
        private void ClearDBUpdates()
        {
            __databaseUpdates.Clear();
            if (QuickUpdates != null)
            {
                QuickUpdates.Clear();
            }
        }
        /// <summary>
        /// Keeps the row for the file in the current status in step with it. Nothing happens until
        /// rows have been loaded or when the status carries no file. With no matching row, a new
        /// one is built from the status. With one or more matches, the first is updated, and more
        /// than one match is also logged row by row.
        /// </summary>
        private void UpdateQuickUpdateFileStatus()
        {
            if (_currentDBStatus.Update == null || _currentDBStatus.Update.FileInfo == null || __databaseUpdates.Count == 0)
            {
                return;
            }
            List<QuickUpdateViewModel> resultList;
            using (var lk = TimedLock.Lock(_lock, TimeSpan.FromSeconds(5)))
            {
                resultList = __databaseUpdates.Where(rec => _currentDBStatus.Update.FileInfo.Compare(rec.FileName, rec.StatusUpdateDate)).ToList();
                if (resultList.Count == 0)
                {
                    _currentDBUpdate = new QuickUpdateViewModel
                    {
                        StatusUpdateDate = _currentDBStatus.Update.FileInfo.Timestamp,
                        Make = _currentDBStatus.Update.Make,
                        Description = _currentDBStatus.Update.Description,
                        FileName = _currentDBStatus.Update.FileInfo.Filename,
                        QUStatus = _currentDBStatus.State == DatabaseUpdateState.InstallingUpdates ? Enums.QUStatusEnum.INSTALLING :
                                   _currentDBStatus.State == DatabaseUpdateState.UpdateInstalled ? Enums.QUStatusEnum.INSTALLED : _currentDBStatus.Update.IsInstalled ? Enums.QUStatusEnum.INSTALLED : Enums.QUStatusEnum.NOTINSTALLED,
                        Model = _currentDBStatus.Update.Model,
                        Country = _currentDBStatus.Update.Country.Name
                    };
                    // Adding through QuickUpdates also puts the row into the wrapped master list
                    // and notifies bindings. Without loaded binding rows, the row goes straight
                    // into the master list.
                    if (QuickUpdates.Count > 0)
                    {
                        QuickUpdates.Add(_currentDBUpdate);
                    }
                    else
                    {
                        __databaseUpdates.Add(_currentDBUpdate);
                    }
                }
                else
                {
                    _currentDBUpdate = resultList[0];
                    _currentDBUpdate.QUStatus = _currentDBStatus.State == DatabaseUpdateState.InstallingUpdates ? Enums.QUStatusEnum.INSTALLING :
                                                _currentDBStatus.State == DatabaseUpdateState.UpdateInstalled ? Enums.QUStatusEnum.INSTALLED :
                                                _currentDBStatus.Update.IsInstalled ? Enums.QUStatusEnum.INSTALLED : Enums.QUStatusEnum.NOTINSTALLED;
                }
            }
            if (resultList.Count > 1)
            {
                App.Logger.Info(string.Format("INTRUDER ALERT - UpdateQuickUpdateFileStatus for {0} - {1} QUs: ",
                                                   _currentDBStatus.Database.DatabaseInfo.Code,
                                                   resultList.Count));
                resultList.ForEach((QuickUpdateViewModel r) => App.Logger.Info($"IA - {r.Country} {r.Description} {r.FileName} {r.Make} {r.Model} {r.StatusDisplay} {r.StatusUpdateDate}"));
            }
        }
        /// <summary>
        /// Does nothing until UpdateQuickUpdateFileStatus has picked a row.
        /// </summary>
        private void UpdateQuickUpdateFileStatus_SetToError()
        {
            if (_currentDBUpdate != null)
            {
                _currentDBUpdate.QUStatus = Enums.QUStatusEnum.ERROR;
            }
        }

        /// <summary>
        /// Shows the stopping indicator and hides progress. ResetStoppingState reverses this when a
        /// stopping or update-installed status follows.
        /// </summary>
        private void UpdateUIOnStopping()
        {
            _dbStatusVM.IsStopping = Visibility.Visible;
            _dbStatusVM.ShowStoppingAnimation = true;
            _dbStatusVM.ShowProgress = Visibility.Collapsed;
            _parent.SetStartStopButtonStatus();
        }
        private void UpdateUIOnStopped()
        {
            _parent.SetStartStopButtonStatus();
        }
        /// <summary>
        /// Each selected item is cast to QuickUpdateViewModel, and only its file name and timestamp
        /// are sent. The install request is started without waiting for it.
        /// </summary>
        private void InstallUpdate(ObservableCollection<object> updates)
        {
            _dataLayer.InstallDatabaseUpdatesAsync(_config.DatabaseInfo.Code,
                updates.Select<object, DatabaseUpdateFileInfo>(u =>
                {
                    var qu = u as QuickUpdateViewModel;
                    return new DatabaseUpdateFileInfo { Filename = qu.FileName, Timestamp = qu.StatusUpdateDate };
                }).ToList());
        }
        #endregion // - Quick Updates -
        #region   - Standard/Common -
        /// <summary>
        /// Called after every change to QuickUpdates or DBCurrentState, because CanInstall is
        /// computed from both.
        /// </summary>
        private void NotifyCanInstall()
        {
            RaisePropertyChanged("CanInstall");
        }
        /// <summary>
        /// Maps the status to the visual state used when none is set explicitly. NOTINSTALLED and
        /// any unlisted value give IDLE_NOTINSTALLED.
        /// </summary>
        private DBStatusVisualStateEnum Deduce_DBStatus_VisualState_FromDBStatus()
        {
            switch (DBStatus)
            {
                case DBStatusEnum.UPTODATE:
                    return DBStatusVisualStateEnum.IDLE_UPDATE;
                case DBStatusEnum.INSTALLEDBUTNOTUPTODATE:
                    return DBStatusVisualStateEnum.INTERMEDIATE;
                case DBStatusEnum.ERROR:
                    return DBStatusVisualStateEnum.IN_ERROR;
                case DBStatusEnum.WARNING:
                    return DBStatusVisualStateEnum.IN_WARNING;
                case DBStatusEnum.NOTINSTALLED:
                default:
                    return DBStatusVisualStateEnum.IDLE_NOTINSTALLED;
            }
        }
        #endregion
        /// <summary>
        /// Starts the install of the whole database from a directory and returns at once. The
        /// continuation only logs when the task reports it did not complete.
        /// </summary>
        internal void StartManualDatabaseInstall(string directory, bool isRemoteInstall)
        {
            DataLayer.InstallDatabaseAsync(_config.DatabaseInfo, directory, isRemoteInstall).ContinueWith(task =>
            {
                if (!task.IsCompleted)
                {
                    App.Logger.ErrorFormat("DBID {0} - StartManualDatabaseInstall() task did not completed for directory {1}.", _config.Id, directory);
                }
            });
        }
        internal void StartManualQuickUpdateInstall(List<string> files, bool isRemoteInstall)
        {
            // A remote install sends only the file name, while a local install sends the full
            // path. Both read the timestamp from the local file's last write time in UTC, so the
            // path must be readable here.
            var updates = files.Select((f) => new DatabaseUpdateFileInfo { Filename = (isRemoteInstall ? Path.GetFileName(f) : f), Timestamp = File.GetLastWriteTimeUtc(f) }).ToList();
            DataLayer.InstallDatabaseUpdatesAsync(
                _config.DatabaseInfo.Code,
                updates).ContinueWith(task =>
                {
                    if (!task.IsCompleted)
                    {
                        App.Logger.ErrorFormat("DBID {0} - StartManualQuickUpdateInstall() task did not completed", _config.Id);
                    }
                });
        }
        /// <summary>
        /// Starts premarking without waiting for it. Progress arrives later as Premarking statuses.
        /// </summary>
        internal void StartManualDatabasePremark()
        {
            DataLayer.PremarkDatabaseAsync(_config.DatabaseInfo.Code).ContinueWith(task =>
            {
                if (!task.IsCompleted)
                {
                    App.Logger.ErrorFormat("DBID {0} - StartManualDatabasePremark() task did not completed", _config.Id);
                }
            });
        }
        #endregion // .. Methods ..
        #region .. Initialisers ...
        /// <summary>
        /// Seeds both map keys with NONE, then maps each existing schedule type: Trigger gives
        /// CONTINUOUS, Timer gives SCHEDULE, Manual gives NONE. Backing fields are written
        /// directly, so no notifications fire during construction. Dictionary.Add throws on a
        /// repeated key, so this method runs once per instance.
        /// </summary>
        private void Initialize_Schedules()
        {
            _mapScheduleTypeMode.Add(Enums.ScheduleType.INSTALL, Enums.ScheduleMode.NONE);
            _mapScheduleTypeMode.Add(Enums.ScheduleType.DOWNLOAD, Enums.ScheduleMode.NONE);
            var mode = Enums.ScheduleMode.NONE;
            if (_config.DownloadSchedule != null)
            {
                if (ScheduleConfiguration.ScheduleType.Trigger == _config.DownloadSchedule.Type)
                {
                    mode = Enums.ScheduleMode.CONTINUOUS;
                    _downloadMode = mode;
                    _lstDownloadSchedulesDisplay = _lstEmptySchedules;
                }
                else if (ScheduleConfiguration.ScheduleType.Timer == _config.DownloadSchedule.Type)
                {
                    mode = Enums.ScheduleMode.SCHEDULE;
                    _downloadMode = mode;
                    _lstDownloadSchedulesDisplay = _lstSchedulesDownload;
                }
                else if (_config.DownloadSchedule.Type == ScheduleConfiguration.ScheduleType.Manual)
                {
                    mode = Enums.ScheduleMode.NONE;
                    _downloadMode = mode;
                    _lstDownloadSchedulesDisplay = _lstEmptySchedules;
                }
                _mapScheduleTypeMode[Enums.ScheduleType.DOWNLOAD] = mode;
            }
            if (_config.InstallSchedule != null)
            {
                if (ScheduleConfiguration.ScheduleType.Trigger == _config.InstallSchedule.Type)
                {
                    mode = Enums.ScheduleMode.CONTINUOUS;
                    _installMode = mode;
                    _lstInstallSchedulesDisplay = _lstEmptySchedules;
                }
                else if (ScheduleConfiguration.ScheduleType.Timer == _config.InstallSchedule.Type)
                {
                    mode = Enums.ScheduleMode.SCHEDULE;
                    _installMode = mode;
                    _lstInstallSchedulesDisplay = _lstSchedulesInstall;
                }
                else if (_config.InstallSchedule.Type == ScheduleConfiguration.ScheduleType.Manual)
                {
                    mode = Enums.ScheduleMode.NONE;
                    _installMode = mode;
                    _lstInstallSchedulesDisplay = _lstEmptySchedules;
                }
                _mapScheduleTypeMode[Enums.ScheduleType.INSTALL] = mode;
            }
            LoadDownloadSchedulesList();
            LoadInstallSchedulesList();
        }
        /// <summary>
        /// Any priority other than Medium or High, including unknown values, becomes LOW.
        /// </summary>
        private void Initialize_Priority()
        {
            switch (_config.Priority)
            {
                case DatabaseConfiguration.InstallPriority.Medium:
                    _dbschedulePriority = Enums.SchedulePriority.MEDIUM;
                    break;
                case DatabaseConfiguration.InstallPriority.High:
                    _dbschedulePriority = Enums.SchedulePriority.HIGH;
                    break;
                default:
                case DatabaseConfiguration.InstallPriority.Low:
                    _dbschedulePriority = Enums.SchedulePriority.LOW;
                    break;
            }
        }
        /// <summary>
        /// Turns each saved start and end cron expression into descriptive text with
        /// CronExpressionDescriptor. An entry whose expressions cannot be described is logged and
        /// skipped, so the other schedules still load. Each view model keeps the raw expressions,
        /// which SaveConfig writes back unchanged.
        /// </summary>
        private void LoadDownloadSchedulesList()
        {
            if (_config.DownloadSchedule == null)
            {
                return;
            }
            string shcedule_start, scheduleEnd;
            List<Schedule> lstScheds = _config.DownloadSchedule.Schedules;
            foreach (Schedule schedCon in lstScheds)
            {
                try
                {
                    shcedule_start = CronExpressionDescriptor.ExpressionDescriptor.GetDescription(schedCon.Start);
                    scheduleEnd = CronExpressionDescriptor.ExpressionDescriptor.GetDescription(schedCon.End);
                }
                catch (Exception e)
                {
                    App.Logger.Error("LoadDownloadSchedulesList(): ExpressionDescriptor.GetDescription has thrown exception.", e);
                    continue;
                }
                string HumanReadableText_In_UK_English = Common.HumanReadableText(shcedule_start, scheduleEnd);
                ScheduleViewModel schedule = new ScheduleViewModel(HumanReadableText_In_UK_English, schedCon.Start, schedCon.End, _dbCode);
                _lstSchedulesDownload.Add(schedule);
            }
        }
        /// <summary>
        /// Same loading for the install schedules. Their entries go into _lstSchedulesInstall,
        /// which InstallMode shows while it is SCHEDULE.
        /// </summary>
        private void LoadInstallSchedulesList()
        {
            if (_config.InstallSchedule == null)
            {
                return;
            }
            string shcedule_start, scheduleEnd;
            List<Schedule> lstScheds = _config.InstallSchedule.Schedules;
            foreach (Schedule schedCon in lstScheds)
            {
                try
                {
                    shcedule_start = CronExpressionDescriptor.ExpressionDescriptor.GetDescription(schedCon.Start);
                    scheduleEnd = CronExpressionDescriptor.ExpressionDescriptor.GetDescription(schedCon.End);
                }
                catch (Exception e)
                {
                    App.Logger.Error("LoadDownloadSchedulesList(): ExpressionDescriptor.GetDescription has thrown exception.", e);
                    continue;
                }
                string HumanReadableText_In_UK_English = Common.HumanReadableText(shcedule_start, scheduleEnd);
                ScheduleViewModel schedule = new ScheduleViewModel(HumanReadableText_In_UK_English, schedCon.Start, schedCon.End, _dbCode);
                _lstSchedulesInstall.Add(schedule);
            }
        }
        #endregion .. Initialisers ...
    }
}
