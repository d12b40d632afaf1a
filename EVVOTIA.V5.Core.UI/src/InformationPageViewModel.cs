using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.Common;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using log4net;
using System.Linq;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Information tab: install, database, support, log, workbook, Excel and user data folders, log
    /// level, version and user details, backed by ILocationsSettings and ILogMgr.
    /// </summary>
    public class InformationPageViewModel : TabPageViewModel
    {
        //** FIELDS

        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ILocationsSettings _locationSettings = null;

        private ILogMgr _logMgr = null;

        #region Fields privacy policy
        private const string ExplorerExe = "explorer.exe";
        #endregion Fields privacy policy

        //** END FIELDS

        //** PUBLIC PROPERTIES

        #region User is administrator

        public bool IsAdmin
        {
            get
            {
                return HasAdminRights();
            }
        }
        #endregion

        #region Tab header

        public override string Header
        {
            get { return LanguageManager.GetLanguageString(_header); }
        }

        #endregion

        #region Tab enabled

        public override bool TabEnabled
        {
            get { return _isEnabled; }
        }

        #endregion

        #region Install directory

        public string InstallDir
        {
            get { return _locationSettings.InstallationDir; }
            set
            {
                _locationSettings.InstallationDir = value;
                OnPropertyChanged("InstallDir");
            }
        }

        #endregion

        #region Is Stats Consented

        public bool IsStatsConsented
        {
            get { return _locationSettings.IsStatsConsented; }
            set
            {
                _locationSettings.IsStatsConsented = value;
                OnPropertyChanged("IsStatsConsented");
            }
        }
        #endregion

        #region Version date information

        public string VersionDateTime
        {
            get 
            { 
                string thirdNumber = string.Empty;

                // The version date shown is the creation time of the running assembly file, in the
                // current culture's short date pattern.
                thirdNumber = File.GetCreationTime(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath).ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);

                thirdNumber = String.Format("{0} {1} ", LanguageManager.GetLanguageString("KeyVersionDate"), thirdNumber);
                
                return thirdNumber; 
            }
        }

        /// <summary>
        /// Gets the year that was copyrighted, which is the last date the assembly was changed.
        /// </summary>
        public int CopyrightYear
        {
            get
            {
                int year;
                try
                {
                    year = File.GetLastWriteTime(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath).Year;
                }
                catch (Exception exc)
                {
                    Log.Error("Failed to get assemby build year", exc);
                    year = DateTime.Now.Year;
                }
                return year;
            }
        }

        #endregion

        #region Database directory

        public string DatabaseDir
        {
            get { return _locationSettings.DatabaseDir; }
            set
            {
                _locationSettings.DatabaseDir = value;
                OnPropertyChanged("DatabaseDir");
            }
        }

        #endregion

        #region Support directory

        public string SupportDir
        {
            get { return _locationSettings.SupportFilesDir; }
            set
            {
                // The support, workbook and Excel folder setters accept only existing directories
                // and throw FormatException otherwise, so a bound text box shows a validation
                // error and keeps the old path.
                if (Directory.Exists(value))
                {
                    _locationSettings.SupportFilesDir = value;
                }
                else
                {
                    throw new FormatException();
                }
                OnPropertyChanged("SupportDir");
            }
        }
        #endregion

        #region Log file directory

        public string LogDir
        {
            get { return _locationSettings.LogFilesDir; }
        }
        #endregion


        #region Log level

        public bool IsDiagnosticLogLevel
        {
            get
            {
                return _logMgr.DiagnosticLogLevel;
            }
            set
            {
                _logMgr.DiagnosticLogLevel = value;
                OnPropertyChanged("IsDiagnosticLogLevel");
            }
        }
        #endregion

        #region Support directory warning

        public string SupportDirWarningMessage
        {
            get { return Tools.GetNotificationTranslation(61054); }
        }
        #endregion

        #region Workbooks directory

        public string WorkbooksDir
        {
            get { return _locationSettings.WorkbooksDir; }
            set
            {
                if (Directory.Exists(value))
                {
                    _locationSettings.WorkbooksDir = value;
                }
                else
                {
                    throw new FormatException();
                }
                OnPropertyChanged("WorkbooksDir");
            }
        }

        #endregion

        #region Excel directory

        public string ExcelDir
        {
            get { return _locationSettings.ExcelDir; }
            set
            {
                if (Directory.Exists(value))
                {
                    _locationSettings.ExcelDir = value;
                }
                else
                {
                    throw new FormatException();
                }
                OnPropertyChanged("ExcelDir");
            }
        }

        #endregion

        #region User Data directory

        public string DBUserDataDir
        {
            get { return _locationSettings.DBUserDataDir; }
        }

        public string DBUserDataVisible
        {
            get {
                // The return value is a Visibility name for binding: the user data row is hidden
                // when the folder is not set or does not exist.
                if (string.IsNullOrEmpty(_locationSettings.DBUserDataDir) || !Directory.Exists(_locationSettings.DBUserDataDir))
                {
                    return ("Hidden");
                }
                return ("Visible");
            }   
        }
        #endregion

        #region Version information

        public string VersionInfo
        {
            get
            {
                //convert datetime to current culture
                DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
                //split the version info - last part is a date
                string[] vis = Regex.Split(_locationSettings.VersionInfo, " ");

                string versionInfo = null;
                try
                {
                    // The last space-separated word of VersionInfo is read as a date in the
                    // current culture and rewritten in its short date pattern, e.g. "5.2.1
                    // 2019-03-14" becomes "5.2.1 14/03/2019" under en-GB.
                    vis[vis.Length - 1] = Convert.ToDateTime(vis.Last(), dtfi).ToString(dtfi.ShortDatePattern);

                    versionInfo = string.Join(" ", vis);
                }
                catch (Exception exc)
                {
                    // If that word is not a date, or VersionInfo has no word, the raw string is
                    // shown and the error logged instead of failing the binding.
                    versionInfo = _locationSettings.VersionInfo;

                    Log.Error("VersionInfo error (" + _locationSettings.VersionInfo + " " + dtfi.ShortDatePattern.ToString() + ")", exc);
                }

                return versionInfo;
            }
        }
        #endregion

        #region Change Support folder Location Command

        /// <summary>
        /// Command to change support folder location
        /// </summary>
        public DelegateCommand ChangeSupportFolderLocCommand { get; set; }
        #endregion

        #region Change Workbooks folder command

        /// <summary>
        /// Command to change workbook folder
        /// </summary>
        public DelegateCommand ChangeWorkbooksFolderCommand { get; set; }
        #endregion

        #region Change Excel folder command

        /// <summary>
        /// Command to change Excel folder
        /// </summary>
        public DelegateCommand ChangeExcelFolderCommand { get; set; }
        #endregion

        #region User name

        public string UserName
        {
            get { return _locationSettings.UserName; }
            set
            {
                _locationSettings.UserName = value;
                OnPropertyChanged("UserName");
            }
        }
        #endregion

        #region Organisation name

        public string OrganisationName
        {
            get { return _locationSettings.OrganisationName; }
            set
            {
                _locationSettings.OrganisationName = value;
                OnPropertyChanged("OrganisationName");
            }
        }

        #endregion

        #region Email Address

        public string EmailAddress
        {
            get { return _locationSettings.EmailAddress; }
            set
            {
                _locationSettings.EmailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        #endregion


        #region Open folder commands

        #region Open installation folder

        public DelegateCommand OpenInstallFolderLocCommand { get; set; }

        #endregion

        #region Open database folder

        public DelegateCommand OpenDatabaseFolderLocCommand { get; set; }

        #endregion

        #region Open support folder

        public DelegateCommand OpenSupportFolderLocCommand { get; set; }
        #endregion

        #region Open log folder

        public DelegateCommand OpenLogFolderLocCommand { get; set; }
        #endregion

        #region Open workbooks folder

        public DelegateCommand OpenWorkbooksFolderLocCommand { get; set; }
        #endregion

        #region Open excel folder

        public DelegateCommand OpenExcelFolderLocCommand { get; set; }
        #endregion

        #region Open UserData folder
        public DelegateCommand OpenDBUserDataFolderLocCommand { get; set; }
        #endregion

        #endregion Open folder commands

        #region Commands for privacy policy view

        /// <summary>
        /// Command to open the privacy policy view, with typed/HTML content
        /// </summary>
        public DelegateCommand ShowPrivacyPolicyCommand { get; set; }

        #endregion

        //** END PUBLIC PROPERTIES


        //** CONSTRUCTOR

        public InformationPageViewModel(string headerKey, ILocationsSettings loc, ILogMgr logMgr)
        {
            _header = headerKey;
            _isEnabled = true;

            _locationSettings = loc;
            _logMgr = logMgr;

            // Commands are created before Load so they exist when the view binds to them.
            InitializeCommands();

            Load();
        }

        #region Methods initialize Commands

        /// <summary>
        /// Initializes the commands used on this panel of controls
        /// </summary>
        private void InitializeCommands()
        {
            InitializeShowPrivacyPolicyCommands();
            InitializeOpenFolderCommands();
            InitializeChangeFolderCommands();
        }

        /// <summary>
        /// Initialize commands for open popup of privacy policy
        /// </summary>
        private void InitializeShowPrivacyPolicyCommands()
        {
            ShowPrivacyPolicyCommand = new DelegateCommand(items => StylesManager.ShowTutorial(null, "KeyPrivacyPolicy", "PrivacyPolicy", true));
        }

        private void InitializeOpenFolderCommands()
        {
            // Each open command is enabled only while its folder is set and exists; OpenFolder
            // checks again because the folder can vanish between CanExecute and Execute.
            OpenInstallFolderLocCommand = new DelegateCommand(folder => OpenFolder(InstallDir),
                folder => !string.IsNullOrEmpty(InstallDir) && Directory.Exists(InstallDir));

            OpenDatabaseFolderLocCommand = new DelegateCommand(folder => OpenFolder(DatabaseDir),
                folder => !string.IsNullOrEmpty(DatabaseDir) && Directory.Exists(DatabaseDir));

            OpenSupportFolderLocCommand = new DelegateCommand(folder => OpenFolder(SupportDir),
                folder => !string.IsNullOrEmpty(SupportDir) && Directory.Exists(SupportDir));

            OpenLogFolderLocCommand = new DelegateCommand(folder => OpenFolder(LogDir),
                folder => !string.IsNullOrEmpty(LogDir) && Directory.Exists(LogDir));

            OpenWorkbooksFolderLocCommand = new DelegateCommand(folder => OpenFolder(WorkbooksDir),
                folder => !string.IsNullOrEmpty(WorkbooksDir) && Directory.Exists(WorkbooksDir));

            OpenExcelFolderLocCommand = new DelegateCommand(folder => OpenFolder(ExcelDir),
                folder => !string.IsNullOrEmpty(ExcelDir) && Directory.Exists(ExcelDir));

            OpenDBUserDataFolderLocCommand = new DelegateCommand(folder => OpenFolder(DBUserDataDir),
                folder => !string.IsNullOrEmpty(DBUserDataDir) && Directory.Exists(DBUserDataDir)); 
        }

        private void OpenFolder(string directory)
        {
            // Paths with invalid characters are not passed to the shell.
            if (directory.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Directory.Exists(directory))
            {
                Process.Start(ExplorerExe, directory);
            }
            else
            {
                // Line breaks are replaced and the path HTML-encoded before logging, so a path
                // cannot add lines to the log.
                Log.InfoFormat("The folder {0} doesn't exist or is invalid", HttpUtility.HtmlEncode(directory.Replace('\n', ' ').Replace('\r', ' ')));
            }
        }

        private void InitializeChangeFolderCommands()
        {
            /*SUPPORT DIRECTORY*/
            ChangeSupportFolderLocCommand = new DelegateCommand(folder => { string newDir = ChangeFolder(SupportDir); if (newDir != SupportDir) SupportDir = newDir; }, folder=> true);

            /*WORKBOOK DIRECTORY*/
            ChangeWorkbooksFolderCommand = new DelegateCommand(folder => { string newDir = ChangeFolder(WorkbooksDir); if (newDir != WorkbooksDir) WorkbooksDir = newDir; }, folder => true);

            /*EXCEL DIRECTORY*/
            ChangeExcelFolderCommand = new DelegateCommand(folder =>
                                                            {
                                                                // Only administrators may change the Excel folder;
                                                                // other users get notification 61031 instead of the
                                                                // folder dialog.
                                                                if (HasAdminRights())
                                                                {
                                                                    string newDir = ChangeFolder(ExcelDir);
                                                                    if (newDir != ExcelDir)
                                                                    {
                                                                        ExcelDir = newDir;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //Show message to the user 61031 
                                                                    StylesManager.ShowNotification<Window>(null, 61031, new object[] { "Workbook1" });
                                                                }
                                                            }, 
                                                            folder => true);
        }

        /// <summary>
        /// Allows to change the directory specified
        /// </summary>
        /// <param name="currentFolder">The directory parameter</param>
        private string ChangeFolder(string currentFolder = "")
        {
            // An empty or null result means the dialog was cancelled, so the current folder is
            // kept.
            string newFolder = UtiHelper.FileExplorer.ChooseFolder(LanguageManager.GetLanguageString("KeyChooseAFolder"), currentFolder); // "Please choose a folder"

            if (string.IsNullOrEmpty(newFolder))
            {
                return currentFolder;
            }

            return newFolder;
        }

        #endregion Methods initialize Commands

        private bool HasAdminRights()
        {
            // Checks the Windows Administrator role for the current process identity; with UAC a
            // non-elevated process of an admin account may not be in that role.
            WindowsIdentity wid = WindowsIdentity.GetCurrent();

            WindowsPrincipal wp = new WindowsPrincipal(wid);
            
            bool hasAdministrativeRight = wp.IsInRole(WindowsBuiltInRole.Administrator);

            return hasAdministrativeRight;
        }

        //** END CONSTRUCTOR

        //** PUBLIC METHODS

        #region Tab is valid

        public override bool IsValid()
        {
            return true;
        }

        #endregion

        #region Tab Load

        public override bool Load()
        {
            _locationSettings.LoadSettings();
            return true;
        }

        #endregion

        #region Tab Save

        public override bool Save()
        {
            // The return value of SaveSettings is not passed on; this tab always reports a
            // successful save.
            _locationSettings.SaveSettings();
            return true;
        }
        #endregion

        //** END PUBLIC METHODS
    }
}
