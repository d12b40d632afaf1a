/*
 * Gathers diagnostics for the V5 Data Update product, both its server and its client parts.
 * CreateSupportFolder finds the install folders from their upgrade codes and the per-user local
 * app data folder. When DUdir has EVVOTIA.ini, it also reads the server settings folder from that
 * file. It creates the Server and Client support subfolders and sets the two exists flags, and the
 * private fields it fills are the state every later step reads. ProcessDiagnosticFiles then adds
 * keys to the shared dictionary and copies ini, config, status, log and licence files into those
 * subfolders.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVOTIA.V5.DiagnosticTool
{
    /// <summary>
    /// Collects data-update client and server details; CreateSupportFolder must run first because
    /// it resolves every directory the Process steps use.
    /// </summary>
    public class DataUpdateDiagnostics
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both ini names start with a backslash so they can be appended straight to a folder path
        /// such as DUdir.
        /// </summary>
        private const string _evvotiaIni = "\\EVVOTIA.ini";
        private const string _userIni = "\\USER.INI";
        /// <summary>
        /// The product code is used only for the patch lookup; the two upgrade codes below are what
        /// locate install folders.
        /// </summary>
        private const string _duProductCode = "{18A65EC3-C676-4305-85D8-E93DE758D7C0}";
        private const string _duUpgradeCode = "{F848E37A-B32F-4CDB-90FF-D3EF38C86699}";
        /// <summary>
        /// This is the same code that DataServiceDiagnostics.SQLBASEdir tries first.
        /// </summary>
        private const string _sqlBaseUpgradeCode = "{22AD27A2-9A52-42E3-A1FC-7B59994FFDC7}";
        /// <summary>
        /// These path fields stay null until CreateSupportFolder runs. The server paths are set
        /// only when EVVOTIA.ini exists in DUdir, and the client path only when the local
        /// data-update folder exists.
        /// </summary>
        private string _dudir;
        private string _sqldir;
        private string _localAppData;
        private string _duServerSettingsDir;
        private string _duServerSupportDir;
        private string _duClientSupportDir;
        /// <summary>
        /// Both flags start false and only CreateSupportFolder sets them to true.
        /// </summary>
        private bool _isV5DUClientExists;
        private bool _isV5DUServerExists;
        /// <summary>
        /// This is the root output folder; the Data Update subfolders live under it, and
        /// LicenceUpdate.log is copied straight into it.
        /// </summary>
        private string v5SupportDir = string.Empty;

        public DataUpdateDiagnostics(string outputDir)
        {
            v5SupportDir = outputDir;
        }

        /// <summary>
        /// A value set before CreateSupportFolder is lost, because that method reassigns _dudir,
        /// _sqldir and _localAppData from the system.
        /// </summary>
        public string DUdir
        {
            get { return _dudir; }
            set { _dudir = value; }
        }

        /// <summary>
        /// Unlike DataServiceDiagnostics.SQLBASEdir, this is a stored value that is not recomputed
        /// on each read.
        /// </summary>
        public string SQLBASEdir
        {
            get { return _sqldir; }
            set { _sqldir = value; }
        }

        public string LocalAppData
        {
            get { return _localAppData; }
            set { _localAppData = value; }
        }

        public string DUServerSettingsDir
        {
            get { return _duServerSettingsDir; }
            set { _duServerSettingsDir = value; }
        }

        /// <summary>
        /// The value ends in a backslash, so appended subpaths such as "\\LICENCE\\" produce a
        /// doubled separator in the string.
        /// </summary>
        public string DUServerSupportDir
        {
            get { return _duServerSupportDir; }
            set { _duServerSupportDir = value; }
        }

        public string DUClientSupportDir
        {
            get { return _duClientSupportDir; }
            set { _duClientSupportDir = value; }
        }

        /// <summary>
        /// DiagnosticManager copies this flag and the server flag right after calling
        /// CreateSupportFolder.
        /// </summary>
        public bool IsV5DUClientExists
        {
            get { return _isV5DUClientExists; }
            set { _isV5DUClientExists = value; }
        }

        public bool IsV5DUServerExists
        {
            get { return _isV5DUServerExists; }
            set { _isV5DUServerExists = value; }
        }

        /// <summary>
        /// The order of these steps matters only for keys: GetLogFiles and GetLicenceDetails check
        /// for existing entries, and a failure in one step aborts the ones after it, since only
        /// some steps catch their own errors.
        /// </summary>
        public void ProcessDiagnosticFiles(IDictionary<string, object> diagnosticInfo)
        {
            try
            {
                GetDataFromIniFile(diagnosticInfo);
                // GetInstalledDUPatches, GetData and GetDUServerData have no try/catch of their
                // own. An error in any of them reaches only the handler below and skips every
                // later step.
                GetInstalledDUPatches(diagnosticInfo);
                // GetData adds its six keys unconditionally, so running this method twice on the
                // same dictionary throws here at the latest.
                GetData(diagnosticInfo);
                GetDUServerData(diagnosticInfo);
                GetV5DUDirListing(diagnosticInfo);
                // This step only copies files and adds no dictionary keys.
                GetDiagnosticsFiles();
                GetLogFiles(diagnosticInfo);
                GetLicenceDetails(diagnosticInfo);
            }
            catch (Exception e)
            {
                Log.Error("Exception during processing Data Update", e);
            }
        }

        private void GetDiagnosticsFiles()
        {
            try
            {
                // With no server install, _duServerSupportDir is null, so these copies and the
                // rest of the step fail together and are logged once.
                Utility.CopyFilesWithSpecificFormat(DUdir, _duServerSupportDir, "*.ini");
                Utility.CopyFilesWithSpecificFormat(DUdir, _duServerSupportDir, "*.config");
                // Arguments are the source folder, the destination folder and the file name. The
                // three archive status files are copied one by one before the wider *.* copy of
                // the settings folder.
                Utility.CopyFile(_duServerSettingsDir + "\\DatabaseArchive\\", _duServerSupportDir, "status.xml");
                Utility.CopyFile(_duServerSettingsDir + "\\DatabaseArchive\\", _duServerSupportDir, "status.xml.bak");
                Utility.CopyFile(_duServerSettingsDir + "\\DatabaseArchive\\", _duServerSupportDir, "status.dat");
                Utility.CopyFilesWithSpecificFormat(_duServerSettingsDir, _duServerSupportDir, "*.*");
                // This runs after the server copies in the same try block, so an exception from
                // any of them also skips the client copy.
                Utility.CopyFilesWithSpecificFormat(_localAppData + "\\EVVOTIA\\V5 DATA UPDATE\\", _duClientSupportDir, "*.*");
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Directory Listing - V5 DataUpdate diagnostics Files", e);
            }
        }

        private void GetLogFiles(IDictionary<string, object> diagnostic)
        {
            try
            {
                // LicenceUpdate.log goes to the root support folder only when no earlier collector
                // has set InstType.
                if (!diagnostic.ContainsKey("InstType"))
                {
                    // The log comes from the general V5 LOGS folder under local app data, not from
                    // the data-update folder.
                    Utility.CopyFile(_localAppData + "\\EVVOTIA\\V5\\LOGS\\", v5SupportDir, "LicenceUpdate.log");
                }
                // CreateSupportFolder creates this folder as "Logs". On the case-insensitive
                // Windows file system, "LOGS" here names the same folder.
                Utility.CopyFilesWithSpecificFormat(_localAppData + "\\EVVOTIA\\V5 DATA UPDATE\\LOGS\\", _duClientSupportDir + "\\LOGS\\", "*.*");
                Utility.CopyFilesWithSpecificFormat(_duServerSettingsDir + "\\LOGS\\", _duServerSupportDir + "\\LOGS\\", "*.*");
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Directory Listing - V5 DataUpdate Log Files", e);
            }
        }

        private void GetLicenceDetails(IDictionary<string, object> diagnostic)
        {
            try
            {
                string Lic1 = "No";
                long size = 0;
                string fileCheck = string.Empty;
                string licenceName = string.Empty;
                string licenceFilename = string.Empty;
                string duServerLicenceFolder = _duServerSettingsDir + "\\LICENCE\\";
                // If the LICENCE folder is missing, GetFiles throws and the catch logs it. None of
                // the five licence keys are then added, which leaves room for another collector's
                // values.
                System.IO.DirectoryInfo licenceSection = new System.IO.DirectoryInfo(duServerLicenceFolder);

                foreach (var file in licenceSection.GetFiles())
                {
                    // With several LC* files, only the last one enumerated sets the reported name
                    // and size, although every one is copied.
                    if (file.Name.StartsWith("LC"))
                    {
                        // Overwrite is true here, so an existing copy in the support LICENCE
                        // folder is replaced instead of raising an exception.
                        System.IO.File.Copy(file.FullName, _duServerSupportDir + "\\LICENCE\\" + file.Name, true);
                        // Reported size is a quarter of the byte length, e.g. 1000 bytes gives
                        // 250.
                        size = file.Length / 4;
                        // The file name keeps its extension, while licenceName loses it. For
                        // example, "LC1234.ENC" gives LicenceFilename "LC1234.ENC" and LicenceName
                        // "LC1234".
                        licenceName = file.Name;
                        licenceFilename = file.Name;
                        if (!string.IsNullOrEmpty(licenceName))
                        {
                            // Replace removes every ".ENC" or ".enc" anywhere in the name, but a
                            // mixed-case ".Enc" is kept.
                            licenceName = licenceName.Replace(".ENC", "").Replace(".enc", "");
                        }
                    }

                    // This is an exact, case-sensitive match, so "LIC1.ENC" does not set Lic1 to
                    // Yes. Because StartsWith("LC") is also case-sensitive, this file is never
                    // taken as the LC licence.
                    if (file.Name == "lic1.enc")
                    {
                        Lic1 = "Yes";
                        System.IO.File.Copy(file.FullName, _duServerSupportDir + "\\LICENCE\\" + file.Name, true);
                    }
                }

                long outInt;
                // size/4 is never negative and has no sign or separators, so this parse always
                // succeeds; the verdict therefore depends only on a licence name longer than one
                // character.
                if (long.TryParse((size / 4).ToString(), System.Globalization.NumberStyles.None, null, out outInt) &&
                    licenceName.Length > 1)
                {
                    fileCheck = "OK";
                }
                else
                {
                    // For example, with no LC file licenceName stays empty, so the result is
                    // SUSPECT, LicenceName is empty and LicenceSize is 0.
                    fileCheck = "SUSPECT";
                }

                // Licence keys are written only once, so a licence already recorded by an earlier
                // collector is kept.
                if (!diagnostic.ContainsKey("LicenceName"))
                {
                    diagnostic.Add("LicenceName", licenceName);
                    diagnostic.Add("LicenceFilename", licenceFilename);
                    diagnostic.Add("LicenceCheck", fileCheck);
                    // LicenceSize is stored as a long, while the other licence values are strings.
                    diagnostic.Add("LicenceSize", size);
                    diagnostic.Add("Lic1", Lic1);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to copy V5 DataUpdate Licence Files", e);
            }
        }

        /// <summary>
        /// This is called only from GetDUServerData, so it runs only when the server support folder
        /// exists.
        /// </summary>
        private void GetV5DUServerDirListing(IDictionary<string, object> diagInfo)
        {
            try
            {
                List<FileInfo> DUArchiveFilesList = new List<FileInfo>();
                List<string> DUArchiveFolders = new List<string>();
                FileInfo file;
                System.IO.DirectoryInfo databaseArchive = new System.IO.DirectoryInfo(_duServerSettingsDir + "\\DatabaseArchive\\");
                // With no archive folder both catalog keys are left out instead of being added
                // empty.
                if (!databaseArchive.Exists)
                {
                    return;
                }

                // Only the names of subfolders are recorded; their contents are not listed.
                foreach (var subDirectory in databaseArchive.GetDirectories())
                {
                    DUArchiveFolders.Add(subDirectory.Name);
                }

                // Only files directly inside DatabaseArchive are catalogued, with the same four
                // fields used by the other listings.
                foreach (var fileName in databaseArchive.GetFiles())
                {
                    file = new FileInfo();
                    file.name = fileName.Name;
                    file.datelastmodified = fileName.LastWriteTime.ToString();
                    file.size = fileName.Length.ToString();
                    // FileVersion is null for files without version information, so the version
                    // field can be null for data or xml files.
                    file.version = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName.FullName).FileVersion;
                    DUArchiveFilesList.Add(file);
                }

                // Both keys are added only after both lists are built, so an exception during
                // enumeration leaves out both of them.
                diagInfo.Add("DatabaseArchiveCatalogFiles", DUArchiveFilesList);
                diagInfo.Add("DatabaseArchiveCatalogFolders", DUArchiveFolders);
            }
            catch (Exception e)
            {
                Log.Error("Failed at GetV5DUServerDirListing", e);
            }
        }


        private void GetV5DUDirListing(IDictionary<string, object> diagInfo)
        {
            try
            {
                List<FileInfo> dirDUListing = new List<FileInfo>();
                // A null _dudir throws in the constructor and the error is logged; the null check
                // never fails.
                System.IO.DirectoryInfo dataUpdateDir = new System.IO.DirectoryInfo(_dudir);

                if (dataUpdateDir != null)
                {
                    FileInfo file;
                    foreach (var fileName in dataUpdateDir.GetFiles())
                    {
                        file = new FileInfo();
                        file.name = fileName.Name;
                        file.datelastmodified = fileName.LastWriteTime.ToString();
                        file.size = fileName.Length.ToString();
                        file.version = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName.FullName).FileVersion;
                        dirDUListing.Add(file);
                    }
                    // An empty install folder adds no v5DUDirListing key.
                    if (dirDUListing.Any())
                    {
                        diagInfo.Add("v5DUDirListing", dirDUListing);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Directory Listing - V5 Data Update", e);
            }
        }

        private void GetDataFromIniFile(IDictionary<string, object> diagInfo)
        {
            try
            {
                string dbServer = string.Empty;
                string updatesFolder = string.Empty;
                string databaseList = string.Empty;
                // This reads the sql.ini in the data-update install folder, unlike
                // DataServiceDiagnostics, which reads the all-users copy.
                if (System.IO.File.Exists(DUdir + "\\sql.ini"))
                {
                    dbServer = Utility.GetIniValue("win32client.ws32", "SERVERPATH", string.Empty, DUdir + "\\sql.ini");
                }
                // The lower-case "user.ini" names the same file as the USER.INI stripped in
                // CreateSupportFolder, because Windows file names are case-insensitive.
                databaseList = Utility.GetIniValue("User", "DatabaseList", string.Empty, _duServerSettingsDir + "\\user.ini");
                updatesFolder = Utility.GetIniValue("QUpdates", "UpdateFilesPath", string.Empty, DUdir + _evvotiaIni);
                // All three keys are added even when empty, so the report always has them.
                diagInfo.Add("DUDBServerPath", dbServer);
                diagInfo.Add("DUDatabaseList", databaseList);
                diagInfo.Add("updatesInstallPath", updatesFolder);
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Directory info from ini file - V5 Data Update", e);
            }
        }

        /// <summary>
        /// This method has no try/catch. An exception here reaches
        /// DiagnosticManager.ProcessDiagnosticFiles, which logs it and returns an empty name
        /// without running the data-service or general collectors.
        /// </summary>
        public void CreateSupportFolder()
        {
            _dudir = Utility.GetInstallPath(_duUpgradeCode);
            _sqldir = Utility.GetInstallPath(_sqlBaseUpgradeCode);
            // LOCALAPPDATA is per user, so the client folder checked below belongs to the account
            // running the tool.
            _localAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            if (System.IO.Directory.Exists(DUdir))
            {
                if (System.IO.File.Exists(DUdir + _evvotiaIni))
                {
                    // The Username value holds a comma-separated list; the text after the last
                    // comma, with "\USER.INI" removed and environment variables expanded, becomes
                    // the server settings folder.
                    _duServerSettingsDir = Utility.GetIniValue("User", "Username", string.Empty, _dudir + _evvotiaIni);
                    // Works with no comma too: LastIndexOf returns -1, so nothing is removed.
                    _duServerSettingsDir = _duServerSettingsDir.Remove(0, _duServerSettingsDir.LastIndexOf(',') + 1);
                    // Replace is case-sensitive, so only the upper-case "\USER.INI" is stripped.
                    _duServerSettingsDir = _duServerSettingsDir.Replace(_userIni, "");
                    // Example: Username "a,b,%ProgramData%\EVVOTIA\DU\USER.INI" is cut to
                    // "%ProgramData%\EVVOTIA\DU\USER.INI". Stripping gives
                    // "%ProgramData%\EVVOTIA\DU", and the variable is then expanded to a full
                    // path.
                    _duServerSettingsDir = Environment.ExpandEnvironmentVariables(_duServerSettingsDir);
                    _duServerSupportDir = v5SupportDir + "\\Data Update\\Server\\";

                    if (System.IO.Directory.Exists(_duServerSupportDir))
                    {
                        // Emptying clears files from an earlier run. CreateDirectory below does
                        // nothing when the folder already exists.
                        Utility.EmptyFolder(_duServerSupportDir);
                    }

                    // The shared "Data Update" parent is created by whichever of the server or
                    // client branches runs first.
                    if (!System.IO.Directory.Exists(v5SupportDir + "\\Data Update"))
                    {
                        System.IO.Directory.CreateDirectory(v5SupportDir + "\\Data Update");
                    }
                    System.IO.Directory.CreateDirectory(_duServerSupportDir);
                    System.IO.Directory.CreateDirectory(_duServerSupportDir + "\\Logs\\");
                    // The Logs and LICENCE subfolders must exist before GetLogFiles and
                    // GetLicenceDetails copy into them, because File.Copy throws when the target
                    // folder is missing.
                    System.IO.Directory.CreateDirectory(_duServerSupportDir + "\\LICENCE\\");
                    _isV5DUServerExists = true;
                }
                // The client folder is checked only when the data-update install folder exists, so
                // a client-only profile without it is not collected.
                if (System.IO.Directory.Exists(_localAppData + "\\EVVOTIA\\V5 DATA UPDATE\\"))
                {
                    // The client support path is set only when the folder exists. Otherwise it
                    // stays null, and client copies elsewhere fail and are logged.
                    _duClientSupportDir = v5SupportDir + "\\Data Update\\Client\\";

                    if (System.IO.Directory.Exists(_duClientSupportDir))
                    {
                        Utility.EmptyFolder(_duClientSupportDir);
                    }

                    if (!System.IO.Directory.Exists(v5SupportDir + "\\Data Update"))
                    {
                        System.IO.Directory.CreateDirectory(v5SupportDir + "\\Data Update");
                    }
                    System.IO.Directory.CreateDirectory(_duClientSupportDir);
                    System.IO.Directory.CreateDirectory(_duClientSupportDir + "\\Logs\\");
                    _isV5DUClientExists = true;
                }
            }
        }

        /// <summary>
        /// This method has no try/catch and adds all six keys even when nothing is installed. In
        /// that case they hold "Not installed", empty strings or null paths.
        /// </summary>
        private void GetData(IDictionary<string, object> diagnosticInfo)
        {
            string installationType = "Not installed";
            string sqlInstallationType = "Not installed";
            string duVersion = string.Empty;
            string sqlVersion = string.Empty;
            string buildDateWithFile = string.Empty;
            string fileName = string.Empty;
            string sqlFileName = string.Empty;

            if (System.IO.Directory.Exists(DUdir))
            {
                if (System.IO.Directory.Exists(SQLBASEdir))
                {
                    // "Standard Installation" is reported only for the primary data-service code.
                    // The fallback branch below reports an empty install type with a named build.
                    sqlInstallationType = "Standard Installation";
                    sqlVersion = Utility.GetVersion(_sqlBaseUpgradeCode);
                    sqlFileName = "V5 Data Service (" + sqlVersion + ")";
                }
                else
                {
                    // Falls back to the second product code and overwrites SQLBASEdir, so the
                    // value reported below is the one that was found.
                    SQLBASEdir = Utility.GetInstallPath("{EDF76643-3BCF-4129-9099-4C8BD4507A30}");

                    if (System.IO.Directory.Exists(SQLBASEdir))
                    {
                        sqlInstallationType = "";
                        sqlVersion = Utility.GetVersion("{EDF76643-3BCF-4129-9099-4C8BD4507A30}");
                        sqlFileName = "Unify SQLBase (" + sqlVersion + ")";
                    }
                }

                string clientFile = "\\EVVOTIA.V5.DataUpdate.UI.exe";
                string serverFile = "\\EVVOTIA.V5.DataUpdate.Service.exe";
                // Example: with only the service executable present, installationType is "Server
                // installation" and fileName is the service executable. With both present the type
                // becomes the complete installation, and the service executable is still used.
                if (System.IO.File.Exists(DUdir + clientFile))
                {
                    installationType = "Client installation";
                    fileName = clientFile;
                }
                // The server check runs after the client check, so the server executable is used
                // for version and date when both exist.
                if (System.IO.File.Exists(DUdir + serverFile))
                {
                    installationType = "Server installation";
                    fileName = serverFile;
                }
                if (System.IO.File.Exists(DUdir + clientFile) && System.IO.File.Exists(DUdir + serverFile))
                {
                    installationType = "Complete installation (Client and Server)";
                }

                // With neither executable present fileName is empty, so version and date are read
                // from DUdir itself.
                duVersion = Utility.GetFileVersionFromPath(DUdir + fileName);
                DateTime duBuildDate = Utility.GetFileLastWriteTimeFromPath(DUdir + fileName);
                // The short date of the current culture, e.g. "25/12/2023" or "12/25/2023".
                string buildDate = duBuildDate.ToShortDateString();
                buildDateWithFile = "V5 DU (" + duVersion + ") Build Date " + buildDate;
            }
            diagnosticInfo.Add("DUInstType", installationType);
            diagnosticInfo.Add("DUBuild", buildDateWithFile);
            diagnosticInfo.Add("DSInstType", sqlInstallationType);
            diagnosticInfo.Add("DSBuild", sqlFileName);
            // DUdir and SQLBASEdir can be null when the install paths are not found; a Dictionary
            // accepts null values.
            diagnosticInfo.Add("DUdir", DUdir);
            diagnosticInfo.Add("SQLBASEdir", SQLBASEdir);
        }

        private void GetDUServerData(IDictionary<string, object> diagnosticInfo)
        {
            // The support folder exists only when CreateSupportFolder found the server settings,
            // so this stands in for "server installed".
            if (System.IO.Directory.Exists(DUServerSupportDir))
            {
                string userDataDirectory = string.Empty;
                string databaseDownloadDirectory = string.Empty;
                string updatesDownloadDirectory = string.Empty;
                string updatesInstallDirectory = string.Empty;
                // The service config is read from the server settings folder, not from the install
                // folder DUdir.
                string duConfigPath = _duServerSettingsDir + "\\EVVOTIA.V5.DataUpdate.Service.config";
                string settingsSectionName = "systemSettings";

                // All four values come from the systemSettings section and are added as keys even
                // when the lookup finds nothing.
                userDataDirectory = Utility.GetValuefromConfig(duConfigPath, settingsSectionName, "databaseUserDataDirectory");
                databaseDownloadDirectory = Utility.GetValuefromConfig(duConfigPath, settingsSectionName, "databaseDownloadDirectory");
                updatesDownloadDirectory = Utility.GetValuefromConfig(duConfigPath, settingsSectionName, "updatesDownloadDirectory");
                updatesInstallDirectory = Utility.GetValuefromConfig(duConfigPath, settingsSectionName, "updatesInstallDirectory");

                diagnosticInfo.Add("DBUserDataDirectory", userDataDirectory);
                diagnosticInfo.Add("DBDownloadDirectory", databaseDownloadDirectory);
                diagnosticInfo.Add("UpdatesDownloadDirectory", updatesDownloadDirectory);
                diagnosticInfo.Add("UpdatesInstallDirectory", updatesInstallDirectory);

                // The archive listing runs only inside this branch, so its catalog keys appear
                // only when the server support folder exists.
                GetV5DUServerDirListing(diagnosticInfo);
            }
        }

        private void GetInstalledDUPatches(IDictionary<string, object> diagnostic)
        {
            // Patches are recorded only when at least one exists; the key is otherwise absent.
            List<string> patchNames =
                Utility.GetPatches(_duProductCode).Select(p => p.Name).ToList();

            if (patchNames.Any())
            {
                diagnostic.Add("DUPatches", patchNames);
            }
        }
    }
}
