/*
 * Builds Procedure objects from the licence service's procedure list and installs or removes one
 * procedure's files from its zip. DownloadAndInstallProcedure finds the procedure by Id in the
 * static ProcedureManager.LicensedProcedures and may download the zip. It then has the licence
 * service unpack it into a Manifest list, and for each entry places or deletes the file in up to
 * three folders resolved by GetInstallPath. The overall outcome is sent once through Client.Send
 * with one of the code constants, after which the unpacked folder is removed. V5Version and the
 * cached support folder are static and shared by all instances.
 */
using EVVOTIA.V5.Shared.Configuration.System.Procedure;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.V5Monitor.Service.Models;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class LicensedProcedureService
    {
        /// <summary>
        /// Win32 INI reader, called only by GetUserUILanguage.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        private static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string Procs = @"Procs\";
        /// <summary>
        /// Codes passed to Client.Send, one for each download or update outcome of
        /// DownloadAndInstallProcedure.
        /// </summary>
        private const int LicensedProcDownloadFailed = 61132;
        private const int LicensedProcedureUpdateFailed = 61133;
        private const int LicensedProcDownloaded = 61134;
        private const int LicensedProcedureUpdated = 61135;
        private const int NotLicensedProcedureUpdated = 61136;
        private const int NotLicensedProcedureUpdateFailed = 61137;
        /// <summary>
        /// Static, and assigned on each GetUserUILanguage call.
        /// </summary>
        private static Encoding _encoding;
        private IEnumerable<Procedure> Procedures
        {
            get => ProcedureManager.LicensedProcedures;
        }

        private ILicenceService _licenceService;
        public LicensedProcedureService(ILicenceService licenceService)
        {
            _licenceService = licenceService;
        }

        /// <summary>
        /// Static, so one value serves every instance. It must be set before
        /// DownloadAndInstallProcedure, which passes it to DownloadProcedure.
        /// </summary>
        public static string V5Version { get; set; }
        /// <summary>
        /// Each service entry becomes a Procedure with Id "FileName,Function", in input order. Only
        /// licensed entries take their two dates from procInfo, where the first tuple with the same
        /// FileName wins. Unlicensed entries, or licensed ones without a tuple, get null dates.
        /// </summary>
        public static IEnumerable<Procedure> GetLicensedProcedures(IList<DocService.ProcedureInfo> licensedProcedures,
            List<Tuple<string, DateTime?, DateTime?>> procInfo)
        {
            //get proc count from v5monitor
            var procedureCount = V5Settings.ProceduresCount;

            var listProcedures = new List<Procedure>();
            foreach (var proc in licensedProcedures)
            {
                int toolCount = 0;
                string procId = proc.FileName + "," + proc.Function;
                if (procedureCount.ContainsKey(procId))
                {
                    // Tool count from the settings under the same Id: "7" gives 7, while a missing
                    // key or text like "x" leaves 0.
                    int.TryParse(procedureCount[procId], out toolCount);
                }

                //for non licensed procs
                DateTime? localModified = null;
                DateTime? manufacturerModified = null;
                if (proc.Licensed)
                {
                    // Item2 becomes the local date and Item3 the manufacturer date.
                    localModified = procInfo.FirstOrDefault(p => p.Item1 == proc.FileName)?.Item2;
                    manufacturerModified = procInfo.FirstOrDefault(p => p.Item1 == proc.FileName)?.Item3;
                }

                Procedure procedure = new Procedure(procId, proc.DisplayName, proc.Description, toolCount,
                    proc.FileName, proc.Name, proc.Function, proc.JATOINIEntry, proc.Licensed, localModified, manufacturerModified, proc.Date);
                procedure.SetProcFlags(proc.Specs, proc.Volumes,proc.NoQuery);
                listProcedures.Add(procedure);
            }
            return listProcedures;
        }

        /// <summary>
        /// procTranslation is used only in logs and notifications. When the list is empty, the Id
        /// is unknown or there is no download path, the method logs an error and returns without
        /// sending any notification.
        /// </summary>
        public void DownloadAndInstallProcedure(string sProcId, string procTranslation, bool licensed, bool download)
        {
            bool success = true;
            if (Procedures == null || !Procedures.Any())
            {
                _Log.Error("No licensed procedures.");
                return;
            }

            var proc = Procedures.ToList().FirstOrDefault(x => x.Id == sProcId);
            if (proc == null || String.IsNullOrEmpty(proc.Id))
            {
                _Log.ErrorFormat("Licensed procedure not found {0}.", sProcId);
                return;
            }

            string downloadPath = LicenceService.DownloadPath("licensedProceduresPath", @"%ALLUSERSPROFILE%\EVVOTIA\V5\LicensedProcedures");
            if (String.IsNullOrEmpty(downloadPath))
            {
                _Log.Error("Unable to get licensed procedures download path.");
                return;
            }

            string destLocalProcCompressed = Path.Combine(downloadPath, $"{proc.Procname}.zip");
            // Starts as whether a zip is already present, which lets unlicensed procedures reuse
            // an existing zip to find files to delete. A download attempt overwrites this with its
            // result, so a failed download skips installation even when an old zip exists.
            bool bProcDownloaded = File.Exists(destLocalProcCompressed);
            //download/overrite procedure
            if (download && proc.Licensed)
            {
                _Log.InfoFormat("Downloading the licensed procedure {0}", procTranslation);
                // Runs the async download on the thread pool and blocks for its result. The token
                // passed can never be cancelled.
                bProcDownloaded = Task.Run(() => _licenceService.DownloadProcedure(downloadPath, proc.Procname, new CancellationToken(), V5Version)).Result;
                if (bProcDownloaded)
                {
                    _Log.InfoFormat("Downloaded the licensed procedure {0}.", procTranslation);
                    Client.Send(LicensedProcDownloaded, new object[] { procTranslation }, NotificationType.Information, NotificationSource.DllSetup, "", 0);
                }
                else
                {
                    _Log.InfoFormat("Downloading the licensed procedure {0} failed.", procTranslation);
                    Client.Send(LicensedProcDownloadFailed, new object[] { procTranslation }, NotificationType.Error, NotificationSource.DllSetup, "", 0);
                }
            }
            ///else: procedure not licensed/does not exist or couldn't be download/ or could be able t download.
            if (bProcDownloaded)
            {
                _Log.Info("Processing zip file.");
                // Null means no usable manifest. The else branch below reports that with the
                // licensed failure code even for unlicensed procedures.
                List<Manifest> manifestFiles = _licenceService.ProcessZipFile(downloadPath, proc.Procname);

                //install/uninstall procedures.
                if (manifestFiles != null)
                {
                    _Log.InfoFormat("Updating the licensed procedure {0}", procTranslation);
                    // Null means nothing was installed or removed. True means at least one action
                    // and no failure, and false means a failure or a rejected file name. Once
                    // false it stays false, because a success only sets it while it is still null.
                    bool? install = null;
                    foreach (var mFile in manifestFiles)
                    {
                        // Parsed with the current culture. A licensed file is replaced only when
                        // its local LastWriteTime is earlier than this date.
                        DateTime fileDate = DateTime.Parse(mFile.FileDate);    
                        // Compared case-insensitively, so "True" and "TRUE" both request
                        // registration.
                        var bRegSvr = mFile.Register.ToLower() == "true" ? true : false;
                        var filePathCode = string.Empty;
                        var destPath = string.Empty;
                        // Each manifest file can target Path1, Path2 and Path3 in turn, and empty
                        // codes are skipped.
                        for (int i = 0; i < 3; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    filePathCode = mFile.Install.Path1;
                                    break;
                                case 1:
                                    filePathCode = mFile.Install.Path2;
                                    break;
                                case 2:
                                    filePathCode = mFile.Install.Path3;
                                    break;
                            }
                            if (!String.IsNullOrEmpty(filePathCode))
                            {
                                destPath = GetInstallPath(filePathCode);
                                if (!string.IsNullOrEmpty(destPath))
                                {
                                    // Rejects names that resolve outside the target folder or the
                                    // unpacked procedure folder, such as "..\x.dll". This marks
                                    // the call as failed and moves on to the next path code.
                                    if (!IsInsideFolder(destPath, mFile.Filename) || !IsInsideFolder(Path.Combine(downloadPath, proc.Procname), mFile.Filename))
                                    {
                                        install = false;
                                        _Log.ErrorFormat("The file name {0} is outside of the folder {1}.", mFile.Filename, destPath);
                                        continue;
                                    }
                                    var bInstallFile = false;
                                    var bUninstallFile = false;
                                    //does not exist or not licensed (which implies old proc, delete)
                                    if (File.Exists(Path.Combine(destPath, mFile.Filename)))
                                    {
                                        FileInfo localProcFI = new FileInfo(Path.Combine(destPath, mFile.Filename));
                                        //proc is licensed, check date and downloaded procedures
                                        if (licensed)
                                        {
                                            bInstallFile = localProcFI.LastWriteTime < fileDate;
                                        }
                                        else bUninstallFile = true; //proc not lic and file exists(there for has to be deleted) 
                                    }
                                    else if (licensed) //file does not exists
                                    {
                                        bInstallFile = true;
                                    }
                                    /////file can be copied if doesn't exist or date time diff.
                                    if (bInstallFile)
                                    {
                                        // Copies from the unpacked folder named after the
                                        // procedure under the download path.
                                        success = _licenceService.InstallProcedure(Path.Combine(downloadPath, proc.Procname), mFile.Filename, destPath, bRegSvr);
                                        if (!success)
                                        {
                                            install = false;
                                            _Log.InfoFormat("Installation of the file {0} in {1} failed.", mFile.Filename, destPath);
                                        }
                                        else
                                        {
                                            if (!install.HasValue) install = true;
                                            _Log.InfoFormat("Installed the file {0} in {1}.", mFile.Filename, destPath);
                                        }
                                    }
                                    else if (bUninstallFile)
                                    {
                                        //only uninstall in Procs and Support files 
                                        // dont uninstall Wizards!visibly
                                        if (filePathCode == "PROCS" || filePathCode == "Support")
                                        {
                                            // Only the codes "PROCS" and "Support" are deleted,
                                            // compared case-sensitively. A code such as "SUPPORT"
                                            // still resolves to a folder in GetInstallPath but is
                                            // never uninstalled here.
                                            success = _licenceService.UninstallProcedure(destPath, mFile.Filename);
                                            if (!success)
                                            {
                                                install = false;
                                                _Log.InfoFormat("Uninstallation of the file {0} from {1} failed.", mFile.Filename, destPath);
                                            }
                                            else
                                            {
                                                if (!install.HasValue) install = true;
                                                _Log.InfoFormat("Uninstalled the file {0} from {1}.", mFile.Filename, destPath);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An unresolved code does not change install, so it alone
                                    // causes no notification.
                                    _Log.InfoFormat("Unable to get install folder for '{0}'.", filePathCode);
                                }
                            }
                        }
                    }
                    // A null value, meaning nothing changed, sends no notification.
                    if (install.GetValueOrDefault() && install.HasValue)
                    {
                        if (proc.Licensed)
                        {
                            Client.Send(LicensedProcedureUpdated, new object[] { procTranslation }, NotificationType.Information, NotificationSource.DllSetup, "", 0);
                        }
                        else
                        {
                            Client.Send(NotLicensedProcedureUpdated, new object[] { procTranslation }, NotificationType.Information, NotificationSource.DllSetup, "", 0);
                        }
                    }
                    else if (!install.GetValueOrDefault() && install.HasValue)
                    {
                        if (proc.Licensed)
                        {
                            Client.Send(LicensedProcedureUpdateFailed, new object[] { procTranslation }, NotificationType.Error, NotificationSource.DllSetup, "", 0);
                            //only delete if file is not locked.
                            if (!IsFileLocked(destLocalProcCompressed, FileAccess.Write))
                            {
                                // Deleting the zip makes the next run find no local zip, so it
                                // downloads again. A zip another process holds for writing is
                                // kept.
                                File.Delete(destLocalProcCompressed);
                            }
                        }
                        else
                        {
                            Client.Send(NotLicensedProcedureUpdateFailed, new object[] { procTranslation }, NotificationType.Error, NotificationSource.DllSetup, "", 0);
                        }
                    }
                    // Removed in both manifest branches, so only the zip stays between runs.
                    DeleteFolder(Path.Combine(downloadPath, proc.Procname));
                }
                else
                {
                    //invalid zip file
                    DeleteFolder(Path.Combine(downloadPath, proc.Procname));
                    _Log.ErrorFormat("Manifest file not found or invalid for licensed procedure {0}.", procTranslation);
                    Client.Send(LicensedProcedureUpdateFailed, new object[] { procTranslation }, NotificationType.Error, NotificationSource.DllSetup, "", 0);
                }
            }
        }

        /// <summary>
        /// Both paths are fully resolved and compared case-insensitively against the folder plus a
        /// trailing separator. With folder "C:\A", "..\AB\x" resolves to "C:\AB\x", which does not
        /// start with "C:\A\" and is rejected.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes only the folder's top-level files before removing it, so a folder that still has
        /// subfolders makes Directory.Delete throw. That error, like any other, is only logged.
        /// </summary>
        private void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    foreach (FileInfo file in directory.GetFiles()) file.Delete();
                    Directory.Delete(path);
                }
                catch (Exception e)
                {
                    _Log.ErrorFormat("Unable to delete {0}.", path, e);
                }
            }
        }

        /// <summary>
        /// Cache for the SUPPORT folder, static and shared across instances and calls.
        /// </summary>
        private static string SupportFilesDirectory;
        /// <summary>
        /// The code is matched after uppercasing, so "procs" and "PROCS" are equal. Unknown codes
        /// give an empty string, as does SUPPORT without a user name or an existing folder, and the
        /// caller logs and skips those.
        /// </summary>
        private string GetInstallPath(string installPath)
        {
            var evvotiaSettings = new EVVOTIASettingsProvider();

            switch (installPath.ToUpper())
            {
                case "V5":
                    return evvotiaSettings.V5ClientPath;
                case "PROCS":
                    return Path.Combine(evvotiaSettings.V5ClientPath, @"PROCS");
                case "DU":
                    return evvotiaSettings.DUPath;
                case "DS":
                    return evvotiaSettings.DUSPath;
                case "V5MONITOR":
                    // Returns the folder of the service's own assembly.
                    return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                case "SUPPORT":
                    //this can change with every reboot
                    if (String.IsNullOrEmpty(SupportFilesDirectory))
                    {
                        string userName = Services.Utility.GetUsername();
                        if (string.IsNullOrEmpty(userName))
                        {
                            break;
                        }
                        var publicWindowsUserFolder = new DirectoryInfo(Environment.GetEnvironmentVariable("public"));
                        var cDocs = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments).Replace(publicWindowsUserFolder.FullName, string.Empty);
                        SupportFilesDirectory = Path.Combine(publicWindowsUserFolder.Parent.FullName, userName + cDocs + @"\EVVOTIA\V5");
                        if (Directory.Exists(SupportFilesDirectory))
                        {
                            return SupportFilesDirectory;
                        }
                        break;
                    }
                    return SupportFilesDirectory;
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads UILanguage from the User section of USER.INI under the user's local application
        /// data folder. That folder is built from the part of LocalApplicationData below this
        /// process's own profile, such as "\AppData\Local". A missing key gives "en-IN", and a
        /// missing user or file gives an empty string.
        /// </summary>
        public static string GetUserUILanguage()
        {
            _encoding = Encoding.UTF8;
            string userName = Services.Utility.GetUsername();
            if (string.IsNullOrEmpty(userName))
            {
                return string.Empty;
            }
            var cDocs = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Replace(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), string.Empty);

            var publicWindowsUserFolder = new DirectoryInfo(Environment.GetEnvironmentVariable("public"));
            var userIniDirectory = Path.Combine(publicWindowsUserFolder.Parent.FullName, userName + cDocs + @"\EVVOTIA\V5\USER.INI");
            if (System.IO.File.Exists(userIniDirectory))
            {
                StringBuilder sbResult = new StringBuilder(2000);

                // Values longer than the 2000-character buffer are truncated.
                GetPrivateProfileString("User", "UILanguage", "en-IN", sbResult, sbResult.Capacity, userIniDirectory);
                string translation = sbResult.ToString();
                byte[] utf8Bytes = _encoding.GetBytes(translation);
                return _encoding.GetString(utf8Bytes);
            }
            return string.Empty;
        }

        /// <summary>
        /// A missing file counts as unlocked. An IOException on open, such as a sharing violation,
        /// counts as locked. Other exceptions, for example access denied, propagate to the caller.
        /// </summary>
        public bool IsFileLocked(string filename, FileAccess file_access)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    return false;
                }
                FileStream stream = new FileStream(filename, FileMode.Open, file_access);
                stream.Close();
                return false;
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
