/*
 * Collects V5 data service diagnostics into a shared dictionary and copies its config files into a
 * "Data Service" subfolder of the support output directory. CreateSupportFolder must run first: it
 * returns true only when the install directory found by SQLBASEdir exists, and it empties or
 * creates the subfolder that the later File.Copy calls write into. ProcessDiagnosticFiles then
 * runs three steps in a fixed order. Each step catches and logs its own exceptions, so one failing
 * step does not stop the others. SQLBASEdir is looked up again on every read, trying one
 * identifier and falling back to a second.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace EVVOTIA.V5.DiagnosticTool
{
    public class DataServiceDiagnostics
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly System.Threading.CancellationToken _cancellationToken;
        /// <summary>
        /// Set by CreateSupportFolder to the output directory plus "\Data Service", and only when
        /// the install directory exists.
        /// </summary>
        private string _duServiceSupportDir;
        /// <summary>
        /// Root output directory given to the constructor. Every copied file lands in its "Data
        /// Service" child.
        /// </summary>
        private string _v5SupportDir = string.Empty;

        public DataServiceDiagnostics(string outputDir)
        {
            _v5SupportDir = outputDir;
        }

        /// <summary>
        /// Returns the first non-empty install path of the two lookups. It may be null or empty
        /// when neither is found.
        /// </summary>
        public string SQLBASEdir
        {
            get
            {
                string path = Utility.GetInstallPath("{22AD27A2-9A52-42E3-A1FC-7B59994FFDC7}");

                if (string.IsNullOrEmpty(path))
                {
                    path = Utility.GetInstallPath("{EDF76643-3BCF-4129-9099-4C8BD4507A30}");
                }

                return path;
            }
        }

        public string DUServiceSupportDir
        {
            get { return _duServiceSupportDir; }
            set { _duServiceSupportDir = value; }
        }

        /// <summary>
        /// Each step adds its keys with Add, which throws on a duplicate key. Calling this twice
        /// with the same dictionary therefore makes the steps fail into their catch blocks.
        /// </summary>
        public void ProcessDiagnosticFiles(IDictionary<string, object> diagInfo)
        {
            GetDataFromIniFile(diagInfo);
            GetV5DSDirListing(diagInfo);
            GetV5DBDirListing(diagInfo);
        }

        /// <summary>
        /// Finds the SQL config file, copies it into the support folder, and reads the
        /// dbntsrv/dbdir value as the database directory. It then catalogues the .dbs files found
        /// one level below that directory.
        /// </summary>
        private void GetV5DBDirListing(IDictionary<string, object> diagInfo)
        {
            try
            {
                string v5DbFilesLocation = string.Empty;

                string sqlConfigFile = SQLBASEdir + "\\sql.ini";
                string talkTalkConfigFile;
                // When the install directory has no sql.ini, the config file's path is read from
                // sqltalk.ini's Session Settings/ConfigFileName entry instead.
                if (!System.IO.File.Exists(sqlConfigFile))
                {
                    talkTalkConfigFile = SQLBASEdir + "\\sqltalk.ini";
                    sqlConfigFile = Utility.GetIniValue("Session Settings", "ConfigFileName", string.Empty, talkTalkConfigFile);
                }

                if (System.IO.File.Exists(sqlConfigFile))
                {
                    // File.Copy without overwrite throws if the target exists. CreateSupportFolder
                    // empties the folder beforehand, which avoids that on a first run.
                    System.IO.File.Copy(sqlConfigFile, _v5SupportDir + "\\Data Service\\sql.ini");
                    v5DbFilesLocation = Utility.GetIniValue("dbntsrv", "dbdir", string.Empty, sqlConfigFile);
                }

                // DBDir is added before anything else can throw, so the key is present even when
                // empty or when the listing below fails.
                diagInfo.Add("DBDir", v5DbFilesLocation);
                // The file name is appended with no separator, so dbdir must end in a backslash.
                // For example, "C:\DB\" gives "C:\DB\FAIL.SQL".
                if (System.IO.File.Exists(v5DbFilesLocation + "FAIL.SQL"))
                {
                    System.IO.File.Copy(v5DbFilesLocation + "FAIL.SQL", _v5SupportDir + "\\Data Service\\FAIL.SQL");
                }

                // An empty directory string makes DirectoryInfo throw. The catch below then logs
                // it, and no catalogue is added.
                System.IO.DirectoryInfo dsDbFilesLocation = new System.IO.DirectoryInfo(v5DbFilesLocation);

                List<FileInfo> fileList = new List<FileInfo>();
                FileInfo file;
                // Only immediate subdirectories are scanned. Files directly in dbdir and files
                // nested deeper are not listed.
                foreach (var subDirectory in dsDbFilesLocation.GetDirectories())
                {
                    foreach (var subDirFile in subDirectory.GetFiles())
                    {
                        // The extension is lower-cased first, so ".DBS" matches as well.
                        if (subDirFile.Extension.ToLower() != ".dbs") continue;

                        file = new FileInfo();
                        file.name = subDirFile.Name;
                        file.datelastmodified = subDirFile.LastWriteTime.ToString();
                        file.size = subDirFile.Length.ToString();
                        file.version = System.Diagnostics.FileVersionInfo.GetVersionInfo(subDirFile.FullName).FileVersion;
                        fileList.Add(file);
                    }
                }

                // The key is added only when at least one file was found, so readers must allow
                // for it being absent.
                if (fileList.Count > 0)
                {
                    diagInfo.Add("dbFilesCatalog", fileList);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Database Directory Listing - V5 Data Service", e);
            }
        }

        /// <summary>
        /// Lists every top-level file of the install directory with its time, size and file
        /// version. Subfolders are not included.
        /// </summary>
        private void GetV5DSDirListing(IDictionary<string, object> diagInfo)
        {
            try
            {
                List<FileInfo> dsDirListing = new List<FileInfo>();
                System.IO.DirectoryInfo dataServiceDir = new System.IO.DirectoryInfo(SQLBASEdir);

                if (dataServiceDir != null)
                {
                    FileInfo file;
                    foreach (var fileName in dataServiceDir.GetFiles())
                    {
                        file = new FileInfo();
                        file.name = fileName.Name;
                        file.datelastmodified = fileName.LastWriteTime.ToString();
                        file.size = fileName.Length.ToString();
                        file.version = System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName.FullName).FileVersion;
                        dsDirListing.Add(file);
                    }

                    if (dsDirListing.Count > 0)
                    {
                        diagInfo.Add("v5DSDirListing", dsDirListing);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Directory Listing - V5 Data Service", e);
            }
        }

        /// <summary>
        /// Reads SERVERPATH from the shared sql.ini under ALLUSERSPROFILE. DBServerPath is always
        /// added and stays empty when that file is missing.
        /// </summary>
        private void GetDataFromIniFile(IDictionary<string, object> diagInfo)
        {
            try
            {
                string dbServer = string.Empty;
                // If the variable is unset, the null concatenates as empty, and the check below
                // uses a root-relative "\EVVOTIA\..." path.
                string commonDBSettingsDir = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");

                if (System.IO.File.Exists(commonDBSettingsDir + "\\EVVOTIA\\V5 Data Service\\sql.ini"))
                {
                    dbServer = Utility.GetIniValue("win32client.ws32", "SERVERPATH", string.Empty, commonDBSettingsDir + "\\EVVOTIA\\V5 Data Service\\sql.ini");
                }

                diagInfo.Add("DBServerPath", dbServer);
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Directory info from ini file - V5 Data Service", e);
            }
        }

        /// <summary>
        /// Returns false both when the install directory is missing and when creating the folder
        /// throws. The manager uses this result to decide whether ProcessDiagnosticFiles runs.
        /// </summary>
        public bool CreateSupportFolder()
        {
            try
            {
                bool dsSupportFolder = false;

                if (System.IO.Directory.Exists(SQLBASEdir))
                {
                    _duServiceSupportDir = _v5SupportDir + "\\Data Service";
                    if (System.IO.Directory.Exists(_duServiceSupportDir))
                    {
                        // An existing folder is emptied so files from an earlier run do not block
                        // the non-overwriting copies.
                        Utility.EmptyFolder(_duServiceSupportDir);
                    }
                    System.IO.Directory.CreateDirectory(_duServiceSupportDir);
                    dsSupportFolder = true;
                }

                return dsSupportFolder;
            }
            catch (Exception e)
            {
                Log.Error("Failed to create V5 Data Service support folder", e);
            }
            return false;
        }
    }
}
