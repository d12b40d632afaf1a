/*
 * Gathers diagnostics for the V5 client install into a V5_Client folder under the output root. It
 * finds the install folder from the product's upgrade code and reads settings from EVVOTIA.ini and
 * the user's user.ini. It then lists folders of interest and copies configuration, licence, log
 * and template files, plus ipconfig /all output. CreateSupportFolder has to run first, since it
 * sets V5dir, the client support folder and the user settings folder that the collectors build
 * paths from. ProcessDiagnosticFiles then fills the caller's dictionary with strings and FileInfo
 * lists under fixed keys, and most collectors catch and log their own exceptions so one failed
 * step does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.Win32;
using System.Diagnostics;
using System.Globalization;

namespace EVVOTIA.V5.DiagnosticTool
{
    /// <summary>
    /// Instance state is filled in stages: the constructor stores the output root,
    /// CreateSupportFolder adds the install and folder paths, and GetDataFromIniFile sets
    /// _dbUpdateDir. The collectors read these fields, so calling them before CreateSupportFolder
    /// leaves them building paths from null or empty strings.
    /// </summary>
    public class V5ClientDiagnostics
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Passed to Utility.GetPatches when listing installed patches; the upgrade code below is
        /// used instead to find the install folder.
        /// </summary>
        private const string _v5ProductCode = "{8A7EEF40-B2D1-4100-8413-7B984B372ECA}";
        private const string _v5UpgradeCode = "{1F1A6E96-7C66-4AB2-BBE8-599DFFADB0BE}";

        /// <summary>
        /// Set by GetUserSettingDirectory. It stays empty if the install directory has no
        /// EVVOTIA.ini, and the collectors then look for paths relative to the current directory.
        /// </summary>
        private string _v5SupportDir = string.Empty;
        /// <summary>
        /// Data update folder, taken from the CDROM or keyfiles setting by GetDataFromIniFile;
        /// while it is null or empty, GetDbUpdateLicenceDetails does nothing.
        /// </summary>
        private string _dbUpdateDir;
        private string _v5dir;
        /// <summary>
        /// User settings folder worked out from EVVOTIA.ini by GetUserSettingDirectory; while it is
        /// empty, paths such as "\\LICENCE\\" built from it start at the root of the current drive.
        /// </summary>
        private string _userSettingsDir = string.Empty;
        /// <summary>
        /// Stays null until CreateSupportFolder finds EVVOTIA.V5.exe. The value it sets there ends
        /// in a backslash, so file names are appended to it directly.
        /// </summary>
        private string _v5ClientSupportDir;
        /// <summary>
        /// Expanded once at construction; if the variable is undefined the text stays as written,
        /// so the paths built from it will not exist.
        /// </summary>
        string userAllPro = Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%");
        string userPublic = Environment.ExpandEnvironmentVariables("%PUBLIC%");

        public string DbUpdateDir
        {
            get { return _dbUpdateDir; }
            set { _dbUpdateDir = value; }
        }

        public string V5dir
        {
            get { return _v5dir; }
            set { _v5dir = value; }
        }

        public string V5ClientSupportDir
        {
            get { return _v5ClientSupportDir; }
            set { _v5ClientSupportDir = value; }
        }

        /// <summary>
        /// Stores the output root only; nothing is created on disk until CreateSupportFolder runs.
        /// </summary>
        public V5ClientDiagnostics(string outputDir)
        {
            _v5SupportDir = outputDir;
        }

        /// <summary>
        /// Helper function to collect diagnostics values.
        /// </summary>
        /// <param name="diagnosticInfo"></param>
        public void ProcessDiagnosticFiles(IDictionary<string, object> diagnosticInfo)
        {
            // The order matters. GetDataFromIniFile sets _dbUpdateDir, which
            // GetDbUpdateLicenceDetails reads next. It also adds SUPPORTFILESPATH, which
            // GetFilesForDiagnostics indexes last. Every key is added with Add, so passing a
            // dictionary that already holds these keys throws. GetRegistryValues and
            // GetInstalledV5Patches have no try/catch, so their exceptions
            // propagate out of this method.
            GetRegistryValues(diagnosticInfo);
            GetInstalledV5Patches(diagnosticInfo);
            GetDataFromIniFile(diagnosticInfo);
            GetV5DirListing(diagnosticInfo);
            GetLicenceDetails(diagnosticInfo);
            GetDbUpdateLicenceDetails(diagnosticInfo);
            GetPROCSListing(diagnosticInfo);
            // These three copy files into the support folder and add nothing to the dictionary.
            GetinstallFilesListing();
            GetLogFilesListing();
            GetTemplateFilesListing();
            // GetRegistryValues, GetLicenceDetails and the listings above already used
            // _userSettingsDir, so they depend on the call made in CreateSupportFolder; this
            // second call reads the same ini entry again.
            GetUserSettingDirectory();
            GetUserFilesListing(diagnosticInfo);
            GetLicenceDirListing(diagnosticInfo);
            CheckForOlderDB(diagnosticInfo);
            GetFilesForDiagnostics(diagnosticInfo);
        }

        /// <summary>
        /// Copy of Files for Diagnostics
        /// </summary>
        /// <param name="diagInfo"></param>
        private void GetFilesForDiagnostics(IDictionary<string, object> diagInfo)
        {
            // All steps share one try block, so the first exception skips every later copy,
            // including the ipconfig output and Notifications.db.
            try
            {
                Utility.CopyFile(_userSettingsDir, _v5ClientSupportDir, "user.ini");
                Utility.CopyFile(_userSettingsDir, _v5ClientSupportDir, "dbmatch.ini");
                Utility.CopyFile(_userSettingsDir, _v5ClientSupportDir, "fldmatch.ini");
                Utility.CopyFile(_userSettingsDir, _v5ClientSupportDir, "xljatfmt.ini");
                Utility.CopyFile(_userSettingsDir, _v5ClientSupportDir, "evvotia.v5.user.config");
                Utility.CopyFilesWithSpecificFormat(_v5dir, _v5ClientSupportDir, "*.config");
                // The key is absent if GetDataFromIniFile failed before adding it.
                if (diagInfo.ContainsKey("SUPPORTFILESPATH"))
                {
                    // Valsum\\ is appended directly, so this finds the folder only when the
                    // SUPPORTFILESPATH value ends in a backslash.
                    Utility.CopyFilesWithSpecificFormat(diagInfo["SUPPORTFILESPATH"].ToString() + "Valsum\\", _v5ClientSupportDir, "*.*");
                }
                // Windows Update's event log, taken from %windir%\\SoftwareDistribution.
                Utility.CopyFile(Environment.ExpandEnvironmentVariables("%windir%") + "\\SoftwareDistribution\\", _v5ClientSupportDir, "ReportingEvents.log");
                // Runs ipconfig /all without a window and captures its standard output;
                // UseShellExecute must be false for RedirectStandardOutput to work.
                Process proc = new System.Diagnostics.Process();

                ProcessStartInfo start = new ProcessStartInfo();
                start.WindowStyle = ProcessWindowStyle.Hidden;
                start.FileName = "ipconfig.exe";
                start.Arguments = "/all";
                start.RedirectStandardOutput = true;
                start.UseShellExecute = false;
                start.CreateNoWindow = true;

                proc.StartInfo = start;
                proc.Start();
                // Reading the whole output before WaitForExit keeps the child from blocking on a
                // full output pipe while this thread waits for it to end.
                string ipconfigOutput = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                // File.WriteAllText replaces any ipconfig.txt already in the folder.
                File.WriteAllText(_v5ClientSupportDir + "ipconfig.txt", ipconfigOutput);

                // The same Notifications.db name is looked up under both %PUBLIC% and
                // %ALLUSERSPROFILE%, and both copies target one file name in the client folder.
                string dbNotificationsPublic = this.userPublic + "\\EVVOTIA\\Notifications\\";
                string dbNotificationsAllPro = this.userAllPro + "\\EVVOTIA\\Notifications\\";
                Utility.CopyFile(dbNotificationsPublic, _v5ClientSupportDir, "Notifications.db");
                Utility.CopyFile(dbNotificationsAllPro, _v5ClientSupportDir, "Notifications.db");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Files for Diagnostics - V5 Client", ex);
            }
        }


        /// <summary>
        /// Get the Directory listing for Licence
        /// </summary>
        /// <param name="diagInfo"></param>
        private void GetLicenceDirListing(IDictionary<string, object> diagInfo)
        {
            // Lists the top-level files of the user's LICENCE folder. A missing folder makes
            // GetFiles throw, which is logged, and no key is added; the key is also left out when
            // the folder is empty.
            try
            {
                List<FileInfo> v5licenceFilesListing = new List<FileInfo>();
                FileInfo fileInfo;
                DirectoryInfo directoryInfo = new DirectoryInfo(_userSettingsDir + "\\LICENCE\\");

                if (directoryInfo != null)
                {

                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        // The FileInfo built here is this program's record with name,
                        // datelastmodified, size and version fields, not System.IO.FileInfo, which
                        // is why the loop variable names its namespace in full.
                        fileInfo = new FileInfo();
                        fileInfo.name = file.Name;
                        // Dates and sizes are stored as text, with the date formatted in the
                        // current culture.
                        fileInfo.datelastmodified = file.LastWriteTime.ToString();
                        fileInfo.size = file.Length.ToString();
                        // FileVersion is null for files without version resources, such as ini or
                        // enc files.
                        fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                        v5licenceFilesListing.Add(fileInfo);
                    }

                    if (v5licenceFilesListing.Any())
                    {
                        diagInfo.Add("v5licenceFilesListing", v5licenceFilesListing);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client Licence Files", ex);
            }
        }

        /// <summary>
        /// Get the Directory listing for V5
        /// </summary>
        /// <param name="diagInfo"></param>
        private void GetV5DirListing(IDictionary<string, object> diagInfo)
        {
            // Lists the top-level files of the install folder and copies evvotia.ini and sql.ini
            // from it. They are matched without regard to case, saved under lower-case names and
            // overwrite earlier copies. The dictionary entry is added only after the loop, so a
            // failure on any file drops the whole listing, although ini files copied before it
            // stay.
            try
            {
                List<FileInfo> v5DirListing = new List<FileInfo>();
                FileInfo fileInfo;
                DirectoryInfo directoryInfo = new DirectoryInfo(V5dir);

                if (directoryInfo != null)
                {
                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        fileInfo = new FileInfo();
                        fileInfo.name = file.Name;
                        fileInfo.datelastmodified = file.LastWriteTime.ToString();
                        fileInfo.size = file.Length.ToString();
                        fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                        v5DirListing.Add(fileInfo);

                        if (fileInfo.name.ToLower() == "evvotia.ini" || fileInfo.name.ToLower() == "sql.ini")
                        {
                            File.Copy(file.FullName, _v5ClientSupportDir+fileInfo.name.ToLower(), true);
                        }
                    }

                    if (v5DirListing.Any())
                    {
                        diagInfo.Add("v5DirListing", v5DirListing);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client", ex);
            }
        }

        /// <summary>
        /// Get Files listing as per Use Data file
        /// </summary>
        private void GetinstallFilesListing()
        {
            // Copies the files of the user settings Report folder into installFiles, creating that
            // folder only when there is something to copy. File.Copy here does not overwrite, so a
            // file already present in installFiles throws and ends the loop. A missing Report
            // folder throws from GetFiles; both cases are logged.
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(_userSettingsDir + "\\Report\\");

                if (directoryInfo != null)
                {
                    System.IO.FileInfo[] files = directoryInfo.GetFiles();

                    if (files.Any())
                    {
                        Directory.CreateDirectory(_v5ClientSupportDir + "installFiles\\");
                    }

                    foreach (System.IO.FileInfo file in files)
                    {
                        File.Copy(file.FullName, _v5ClientSupportDir + "installFiles\\" + file.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client Install Files", ex);
            }
        }

        /// <summary>
        /// Get the log files listing.
        /// </summary>
        private void GetLogFilesListing()
        {
            try
            {
                Directory.CreateDirectory(_v5ClientSupportDir + "\\LOGS");
                Utility.CopyFilesWithSpecificFormat(_userSettingsDir + "\\Logs\\", _v5ClientSupportDir + "\\LOGS\\", "*.*");
                // String.Equals is ordinal and case-sensitive. The LOCALAPPDATA logs are skipped
                // only when the user folder, after expansion, is spelled exactly as
                // %LOCALAPPDATA%\\EVVOTIA\\V5; any difference in case or separators copies the
                // same folder twice.
                bool isSameDir = (_userSettingsDir + "\\Logs\\").Equals((Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\EVVOTIA\\V5\\Logs\\"));

                if (!isSameDir)
                {
                    Utility.CopyFilesWithSpecificFormat(Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\EVVOTIA\\V5\\Logs", _v5ClientSupportDir + "\\LOGS\\", "*.*");
                }

                // Logs under the all-users profile and the public folder are copied too; all four
                // sources feed one LOGS folder, so files with the same name meet there.
                Utility.CopyFilesWithSpecificFormat(userAllPro + "\\EVVOTIA\\LOGS\\", _v5ClientSupportDir + "\\LOGS\\", "*.*");
                Utility.CopyFilesWithSpecificFormat(userPublic + "\\EVVOTIA\\LOGS\\", _v5ClientSupportDir + "\\LOGS\\", "*.*");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client Log Files", ex);
            }
        }

        /// <summary>
        /// Get Template files listing as per Use Data file
        /// </summary>
        private void GetTemplateFilesListing()
        {
            try
            {
                {
                    // The template root is read from the [User] UserTemplate setting of
                    // evvotia.ini. If it is empty, the paths below start at a bare backslash.
                    string userTemplate = Utility.GetIniValue("User", "UserTemplate", string.Empty, _v5dir + "\\evvotia.ini");
                    // An exception from any of these calls skips the copies after it.
                    Directory.CreateDirectory(_v5ClientSupportDir + "\\Template");
                    Utility.CopyFile(userPublic + "\\EVVOTIA\\", _v5ClientSupportDir + "Template\\", "JATOV5UserList.ini");
                    Utility.CopyFile(userTemplate + "\\UserProfileFolder\\", _v5ClientSupportDir + "\\Template\\", "USER.ini");
                    Utility.CopyFile(userTemplate + "\\SupportFilesFolder\\Valsum\\", _v5ClientSupportDir + "\\Template\\", "Val25cen.ini");
                    Utility.CopyFile(userTemplate + "\\SupportFilesFolder\\Valsum\\", _v5ClientSupportDir + "\\Template\\", "Val25cus.ini");
                    Utility.CopyFile(userTemplate + "\\UserProfileFolder\\", _v5ClientSupportDir + "\\Template\\", "dbmatch.ini");//dbmatch file is templates dir copy if found.
                }

            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client Templates", ex);
            }
        }

        private void GetPROCSListing(IDictionary<string, object> diagInfo)
        {
            // Lists files in the install folder's PROCS subfolder. As with the other listings, the
            // key is added only when at least one file is found, and a missing folder is logged.
            try
            {
                List<FileInfo> procsListing = new List<FileInfo>();
                FileInfo fileInfo;
                DirectoryInfo directoryInfo = new DirectoryInfo(_v5dir + "\\PROCS\\");

                if (directoryInfo != null)
                {
                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        fileInfo = new FileInfo();
                        fileInfo.name = file.Name;
                        fileInfo.datelastmodified = file.LastWriteTime.ToString();
                        fileInfo.size = file.Length.ToString();
                        fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                        procsListing.Add(fileInfo);
                    }

                    if (procsListing.Any())
                    {
                        diagInfo.Add("procsListing", procsListing);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client Procedures", ex);
            }
        }

        /// <summary>
        /// Get User files listing under user settings directory if accessible.
        /// </summary>
        /// <param name="diagInfo"></param>
        private void GetUserFilesListing(IDictionary<string, object> diagInfo)
        {
            // Lists only the top level of the user settings folder. When _userSettingsDir is empty
            // the DirectoryInfo constructor throws ArgumentException, which is logged, so no key
            // is added.
            try
            {
                List<FileInfo> UserfilesListing = new List<FileInfo>();
                FileInfo fileInfo;
                DirectoryInfo directoryInfo = new DirectoryInfo(_userSettingsDir);

                if (directoryInfo != null)
                {
                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        fileInfo = new FileInfo();
                        fileInfo.name = file.Name;
                        fileInfo.datelastmodified = file.LastWriteTime.ToString();
                        fileInfo.size = file.Length.ToString();
                        fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                        UserfilesListing.Add(fileInfo);
                    }

                    if (UserfilesListing.Any())
                    {
                        diagInfo.Add("UserfilesListing", UserfilesListing);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client User Files", ex);
            }
        }

        /// <summary>
        /// Creates the V5 client support folder which can be used to collect V5 client diagnostics information.
        /// </summary>
        public bool CreateSupportFolder()
        {
            // Resolves the install path from the upgrade code. It returns false when the product
            // is not installed or when EVVOTIA.V5.exe is absent, and no client folder is then
            // made.
            bool returnValue = false;
            V5dir = Utility.GetInstallPath(_v5UpgradeCode);

            if (String.IsNullOrEmpty(V5dir))
            {
                return false;
            }

            if (File.Exists(V5dir + "\\EVVOTIA.V5.exe"))
            {
                // The trailing backslash lets later steps append file names directly.
                _v5ClientSupportDir = _v5SupportDir + "\\V5_Client\\";

                if (Directory.Exists(_v5ClientSupportDir))
                {
                    // An existing folder from an earlier run is passed to Utility.EmptyFolder
                    // before it is reused.
                    Utility.EmptyFolder(_v5ClientSupportDir);
                }

                Directory.CreateDirectory(_v5ClientSupportDir);
                returnValue = true;

            }
            // Runs whether or not the executable was found, so _userSettingsDir is set even when
            // this returns false; it is skipped only when no install path was found.
            GetUserSettingDirectory();
            return returnValue;
        }

        private void GetRegistryValues(IDictionary<string, object> diagnostic)
        {
            // Registry.GetValue returns null when the key is missing and the default when only the
            // value is missing, so both strings can be null or empty. A null AddInInstalled just
            // fails the comparison below.
            string proxyServer = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings", "ProxyServer", string.Empty);
            string AddInInstalled = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\Excel\Addins\TalriVo.Connect", "Description", string.Empty);
            string isAddinEnabled = string.Empty;

            // The add-in counts as present only when its Description value is exactly
            // "TalriVo".
            if (AddInInstalled == "TalriVo")
            {
                isAddinEnabled = "Yes";
            }
            else
            {
                isAddinEnabled = "No";
            }

            // ProxyEnabled is reported only when proxyserver.dat sits in the user settings folder,
            // which CreateSupportFolder must have set. Its value is the raw ProxyServer text,
            // possibly null.
            if (File.Exists(_userSettingsDir + "\\proxyserver.dat"))
            {
                diagnostic.Add("ProxyEnabled", proxyServer);
            }

            diagnostic.Add("AddinInstalled", isAddinEnabled);

        }

        /// <summary>
        /// The [User] Username value holds a comma-separated list whose last item is the path to
        /// USER.INI. For example, "1,%APPDATA%\EVVOTIA\V5\USER.INI" becomes
        /// "%APPDATA%\EVVOTIA\V5" and is then expanded. With no comma, LastIndexOf gives -1, so
        /// nothing is removed. The "\USER.INI" removal is case-sensitive.
        /// </summary>
        private string GetUserSettingDirectory()
        {
            // When EVVOTIA.ini is missing, the previous value is kept and returned unchanged.
            if (File.Exists(V5dir + "\\EVVOTIA.ini"))
            {
                _userSettingsDir = Utility.GetIniValue("User", "Username", string.Empty, V5dir + "\\EVVOTIA.ini");
                _userSettingsDir = _userSettingsDir.Remove(0, _userSettingsDir.LastIndexOf(',') + 1);
                _userSettingsDir = _userSettingsDir.Replace("\\USER.INI", "");
                _userSettingsDir = Environment.ExpandEnvironmentVariables(_userSettingsDir);
            }
            return _userSettingsDir;
        }

        private void GetLicenceDetails(IDictionary<string, object> diagnostic)
        {
            try
            {
                // Only the user's LICENCE folder is scanned. Each file whose name starts with LC
                // is copied, and the last one met in enumeration order sets LicenceName,
                // LicenceFilename and LicenceSize; lic1.enc is copied and flagged separately.
                string lic1 = "No", LicenceCheck, LicenceName, LicenceFilename;
                const int _headerSizeBytes = 4;
                long LicenceSize = 0;
                string licPath = _userSettingsDir + "\\LICENCE\\";
                LicenceCheck = string.Empty;
                LicenceName = string.Empty;
                LicenceFilename = string.Empty;
                DirectoryInfo info = new DirectoryInfo(licPath);

                foreach (var file in info.GetFiles())
                {
                    if (file.Name.StartsWith(@"LC"))
                    {
                        File.Copy(file.FullName, _v5ClientSupportDir + file.Name, true);
                        // File length divided by four in whole units: a 1002-byte file gives 250.
                        LicenceSize = (file.Length / _headerSizeBytes);
                        LicenceName = file.Name;
                        LicenceFilename = file.Name;

                        if (!String.IsNullOrEmpty(LicenceName))
                        {
                            // Only the exact suffixes .ENC and .enc are removed, so LC01.ENC
                            // becomes LC01.
                            LicenceName = LicenceName.Replace(".ENC", "").Replace(".enc", "");
                        }
                    }

                    if (file.Name == "lic1.enc")
                    {
                        lic1 = "Yes";
                        File.Copy(file.FullName, _v5ClientSupportDir + file.Name, true);
                    }
                }

                long a = 0;

                // LicenceSize / 4 is a non-negative whole number whose digits NumberStyles.None
                // accepts, so the parse succeeds and the result turns on the name. LC01 with 1002
                // bytes gives 250 / 4 = 62, parsed as 62, with name length 4, so OK. With no LC
                // file the name is empty and the check is SUSPECT.
                if (long.TryParse(((LicenceSize) / _headerSizeBytes).ToString(), NumberStyles.None, null, out a) && LicenceName.Length > 1)
                {
                    LicenceCheck = @"OK";
                }
                else
                {
                    LicenceCheck = @"SUSPECT";
                }

                // All five keys are added together after the scan; a missing LICENCE folder throws
                // from GetFiles and leaves them all out.
                diagnostic.Add("LicenceName", LicenceName);
                diagnostic.Add("LicenceFilename", LicenceFilename);
                diagnostic.Add("LicenceCheck", LicenceCheck);
                diagnostic.Add("LicenceSize", LicenceSize);
                diagnostic.Add("Lic1", lic1);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to collect licence information", ex);
            }
        }

        private void GetDbUpdateLicenceDetails(IDictionary<string, object> diagInfo)
        {
            try
            {
                // Nothing is reported when neither CDROM nor keyfiles gave a folder, including
                // when GetDataFromIniFile skipped its work.
                if (string.IsNullOrEmpty(_dbUpdateDir))
                {
                    return;
                }

                DriveInfo drive = new DriveInfo(this._dbUpdateDir);


                // Folders on a CD-ROM drive are not read; on any other drive only files whose
                // extension is exactly .enc, compared case-sensitively, are listed.
                if (drive.DriveType != DriveType.CDRom)
                {
                    List<FileInfo> dbUpdateDirLicenceCatalog = new List<FileInfo>();
                    FileInfo fileInfo;
                    DirectoryInfo directoryInfo = new DirectoryInfo(_dbUpdateDir);

                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        if (file.Extension == ".enc")
                        {
                            fileInfo = new FileInfo();
                            fileInfo.name = file.Name;
                            fileInfo.datelastmodified = file.LastWriteTime.ToString();
                            fileInfo.size = file.Length.ToString();
                            fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                            dbUpdateDirLicenceCatalog.Add(fileInfo);
                        }
                    }

                    // Unlike most listings, this key is added even when no .enc file was found.
                    diagInfo.Add("dbUpdateDirLicenceCatalog", dbUpdateDirLicenceCatalog);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to collect licence information - V5 DataUpdate", ex);
            }
        }

        private void CheckForOlderDB(IDictionary<string, object> diagnostic)
        {
            string sdbs;
            string[] sdb;
            string olderSdbPath = string.Empty;
            // Neither read is wrapped in a try block, so an exception from Utility here propagates
            // out of ProcessDiagnosticFiles and skips GetFilesForDiagnostics.
            sdbs = Utility.GetIniValue("User", "DatabaseList", string.Empty, _userSettingsDir + "\\user.ini");
            sdb = Utility.GetIniSectionsValue("Databases", _userSettingsDir + "\\user.ini");

            if (sdb.Length > 0)
            {
                foreach (var sdbDetails in sdb)
                {
                    // Each entry is expected as "name=YYYYMM..." in the [Databases] section. An
                    // entry without '=', with fewer than six characters after it or with no valid
                    // year and month is logged and skipped.
                    try
                    {
                        var sdbName = sdbDetails.Substring(0, sdbDetails.IndexOf("="));
                        var sdbYear = sdbDetails.Substring(sdbDetails.IndexOf("=") + 1, 4);
                        var sdbMonth = sdbDetails.Substring(sdbDetails.IndexOf("=") + 5, 2);
                        var dtSdb = new DateTime(int.Parse(sdbYear), int.Parse(sdbMonth), 1);
                        // Counts whole months between the entry and today, ignoring days. An entry
                        // for November of one year, checked in February of the next, gives 12 + 2
                        // - 11 = 3, which is not over three, so it is not listed; in March it
                        // gives 4 and is listed.
                        int monthDif = ((DateTime.Now.Year - dtSdb.Year) * 12) + DateTime.Now.Month - dtSdb.Month;

                        // String.Contains is a substring test, so a name that is part of another
                        // name in DatabaseList also counts as listed.
                        if (sdbs.Contains(sdbName) && monthDif > 3)
                        {
                            // Each old entry is written as a tab, the raw entry and CRLF;
                            // DBWarning is an empty string when none qualify.
                            olderSdbPath = olderSdbPath + "\t" + sdbDetails + "\r\n";
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("Failed to check database entry {0} - V5 Client", sdbDetails), ex);
                    }
                }
            }

            diagnostic.Add("DBWarning", olderSdbPath);
        }

        private void GetDataFromIniFile(IDictionary<string, object> diagnostic)
        {
            try
            {
                // Runs only when the client support folder exists, that is after
                // CreateSupportFolder found EVVOTIA.V5.exe. Otherwise no key from this method is
                // added, and later steps see no SUPPORTFILESPATH or DbUpdateDir.
                if (Directory.Exists(_v5ClientSupportDir))
                {
                    string ClLang = Utility.GetIniValue("User", "UILanguage", string.Empty, _userSettingsDir + "\\user.ini");
                    string DataLang = Utility.GetIniValue("User", "Language", string.Empty, _userSettingsDir + "\\user.ini");
                    string InstType = Utility.GetIniValue("Configuration", "InstallationType", string.Empty, V5dir + "\\evvotia.ini");
                    string v5ClientBuild = Utility.GetIniValue("Configuration", "Build", string.Empty, V5dir + "\\evvotia.ini");
                    // A non-empty keyfiles value replaces CDROM as the data update folder.
                    _dbUpdateDir = Utility.GetIniValue("Configuration", "CDROM", string.Empty, V5dir + "\\evvotia.ini");
                    string keysFile = Utility.GetIniValue("Configuration", "keyfiles", string.Empty, V5dir + "\\evvotia.ini");

                    if (keysFile != "")
                    {
                        _dbUpdateDir = Utility.GetIniValue("Configuration", "keyfiles", string.Empty, V5dir + "\\evvotia.ini");
                    }

                    string V5WLTPBuild = string.Empty;
                    string wltpPath = Utility.GetIniValue("User", "WLTPPath", string.Empty, _userSettingsDir + "\\user.ini");

                    // An empty WLTPPath falls back to the Documents folder. An ini value is joined
                    // straight to the DLL name, so it needs a trailing backslash.
                    if (wltpPath.Length == 0)
                    {
                        wltpPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\EVVOTIA\\V5\\WLTP\\";
                    }

                    string coreFilePath = wltpPath + @"EVVOTIA.WLTP.Client.UI.dll";
                    string wltpComponentDate = string.Empty;

                    if (wltpPath.Length > 0 && File.Exists(coreFilePath))
                    {
                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(coreFilePath);
                        V5WLTPBuild = versionInfo.FileVersion;
                        wltpComponentDate = File.GetLastWriteTime(coreFilePath).ToString();
                    }

                    // Boolean.Parse accepts only true or false, in any case. Another value throws
                    // before the catalogs are built and before any key is added, so the whole
                    // method reports nothing.
                    bool licWLTP = Boolean.Parse(Utility.GetIniValue("WLTP", "LicensedForWLTP", "false", _userSettingsDir + "\\user.ini"));
                    string isLicensedForWLTP = (licWLTP) ? "Yes" : "No";

                    // These two helpers add their keys before the block below, so a later failure
                    // leaves WLTPCatalog and v5SupportFilesListing in place.
                    GetWLTPFileCatalog(diagnostic, wltpPath);
                    string EvvotiaWorkbookPath = string.Empty, supportFilesPath = string.Empty, licPath = string.Empty, sdbs = string.Empty;
                    EvvotiaWorkbookPath = Utility.GetIniValue("User", "EvvotiaWorkbookPath", string.Empty, _userSettingsDir + "\\user.ini");
                    supportFilesPath = Utility.GetIniValue("User", "SUPPORTFILESPATH", string.Empty, _userSettingsDir + "\\user.ini");
                    licPath = Utility.GetIniValue("Licence Control", "LicencePath", string.Empty, _userSettingsDir + "\\user.ini");
                    sdbs = Utility.GetIniValue("User", "DatabaseList", string.Empty, _userSettingsDir + "\\user.ini");

                    GetSupportFilesListing(diagnostic, supportFilesPath);
                    string ServerIP = Utility.GetIniValue("2GB+", "IPAddress", string.Empty, V5dir + "\\evvotia.ini");

                    // An empty address or the loopback address is reported as not a server
                    // installation.
                    if ((ServerIP == "") || (ServerIP == "127.0.0.1"))
                    {
                        ServerIP = @"Not a Server installation";
                    }

                    // Always reported as an empty string.
                    string v5ServerDir = string.Empty;

                    // The keys are added one by one, so a duplicate key stops the list at that
                    // point, with the earlier ones kept.
                    diagnostic.Add("wltpComponentDate", wltpComponentDate);
                    diagnostic.Add("V5ClientLanguage", ClLang);
                    diagnostic.Add("V5DataLanguage", DataLang);
                    diagnostic.Add("InstType", InstType);
                    diagnostic.Add("wltpVersion", V5WLTPBuild);
                    diagnostic.Add("V5dir", V5dir);
                    diagnostic.Add("UserSettingsDir", _userSettingsDir);
                    diagnostic.Add("EvvotiaWorkbookPath", EvvotiaWorkbookPath);
                    diagnostic.Add("SUPPORTFILESPATH", supportFilesPath);
                    diagnostic.Add("LicencePath", licPath);
                    diagnostic.Add("DatabaseList", sdbs);
                    diagnostic.Add("ServerIP", ServerIP);
                    diagnostic.Add("v5ServerDir", v5ServerDir);
                    diagnostic.Add("DbUpdateDir", _dbUpdateDir);
                    diagnostic.Add("v5ClientBuild", v5ClientBuild);
                    diagnostic.Add("LicensedForWLTP", isLicensedForWLTP);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory info from ini file - V5 Client", ex);
            }
        }

        private void GetWLTPFileCatalog(IDictionary<string, object> diagInfo, string wltpPath)
        {
            try
            {
                // WLTPCatalog is added even when the folder is missing, as an empty list.
                List<FileInfo> wltpCatalog = new List<FileInfo>();

                if (Directory.Exists(wltpPath))
                {
                    FileInfo fileInfo;
                    DirectoryInfo directoryInfo = new DirectoryInfo(wltpPath);

                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        fileInfo = new FileInfo();
                        fileInfo.name = file.Name;
                        fileInfo.datelastmodified = file.LastWriteTime.ToString();
                        fileInfo.size = file.Length.ToString();
                        fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                        wltpCatalog.Add(fileInfo);
                    }
                }

                diagInfo.Add("WLTPCatalog", wltpCatalog);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client WLTP", ex);
            }
        }

        private void GetSupportFilesListing(IDictionary<string, object> diagInfo, string supportFilesPath)
        {
            try
            {
                // v5SupportFilesListing is added even when the path is empty or missing, as an
                // empty list.
                List<FileInfo> v5SupportFilesListing = new List<FileInfo>();

                if (Directory.Exists(supportFilesPath))
                {
                    FileInfo fileInfo;
                    DirectoryInfo directoryInfo = new DirectoryInfo(supportFilesPath);

                    foreach (System.IO.FileInfo file in directoryInfo.GetFiles())
                    {
                        fileInfo = new FileInfo();
                        fileInfo.name = file.Name;
                        fileInfo.datelastmodified = file.LastWriteTime.ToString();
                        fileInfo.size = file.Length.ToString();
                        fileInfo.version = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                        v5SupportFilesListing.Add(fileInfo);
                    }
                }

                diagInfo.Add("v5SupportFilesListing", v5SupportFilesListing);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get Directory Listing - V5 Client Support Files", ex);
            }
        }

        private void GetInstalledV5Patches(IDictionary<string, object> diagnostic)
        {
            // Utility.GetPatches is given the product code, and only patch names are kept.
            // V5Patches is added only when at least one patch is returned, and exceptions are not
            // caught here.
            var items = Utility.GetPatches(_v5ProductCode).Select(p => p.Name).ToList();

            if (items.Any())
            {
                diagnostic.Add("V5Patches", items);
            }
        }
    }
}
