/*
 * Finds, downloads, extracts and installs V5 patch packages for the local install. V5UpdateManager
 * reads which components are installed and asks the doc service, through a licence service, for
 * available updates. It then filters and sorts them and hands each applicable one to
 * V5UpdateService, which stores it as a zip in a download folder. Installing extracts the stored
 * zips into an Updates subfolder, records each archive entry in a static list, and passes all
 * entries to one hidden msiexec run. GetV5Updates must run before DownloadV5Updates, and
 * ExtractZipFiles before InstallV5Update in the same process, because later steps read state the
 * earlier ones set.
 */
using log4net;
using Newtonsoft.Json;
using DocService;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Settings.Model;
using EVVOTIA.V5.V5Monitor.Shared;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Static members hold the download folder, the shared patch list and the version sent with
    /// downloads, so every instance and the manager see the same values.
    /// </summary>
    public class V5UpdateService
    {
        #region Variable(s)
        private static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ILicenceService _licenceService;
        /// <summary>
        /// Cached download folder; it stays null while the lookup returns nothing, so each
        /// DownloadPath read retries the lookup until one succeeds.
        /// </summary>
        private static string _downloadPath = null;
        /// <summary>
        /// Set by the manager before each download and passed on to the licence service's download
        /// call.
        /// </summary>
        public static string V5Version { get; set; }
        #endregion

        #region property
        private static string DownloadPath
        {
            get
            {
                if (string.IsNullOrEmpty(_downloadPath))
                {
                    // Asks the licence service for the folder under the "v5UpdatesPath" key,
                    // giving it the environment-variable path as the default.
                    _downloadPath = LicenceService.DownloadPath("v5UpdatesPath", @"%ALLUSERSPROFILE%\EVVOTIA\V5\V5Updates");
                }
                return _downloadPath;
        }
    }

        /// <summary>
        /// Filled by ExtractZipFiles with one entry per archive entry and read by InstallV5Update;
        /// it stays null until the first extraction with a non-empty update list in this process.
        /// </summary>
        private static List<PatchFileInfo> PatchFileInfoList { get; set; }

        /// <summary>
        /// Subfolder of the download folder that the zips are extracted into; null whenever the
        /// download folder is unknown.
        /// </summary>
        private static string V5UpdateInstallationPath
        {
            get { return DownloadPath == null ? null : Path.Combine(DownloadPath, "Updates"); }
        }
        #endregion
        public V5UpdateService(ILicenceService licenceService)
        {
            _licenceService = licenceService;
        }
        /// <summary>
        /// This method will download V5 update
        /// </summary>
        /// <param name="v5Update"></param>
        public void DownloadV5Update(V5UpdateInfo v5Update)
        {
            if (string.IsNullOrEmpty(DownloadPath))
            {
                _Log.Error("Unable to get V5 Updates download path.");
                return;
            }
            // Each update is stored as its FileName plus ".zip" directly under the download
            // folder; ExtractZipFiles rebuilds the same path to find it.
            string destination = Path.Combine(DownloadPath, v5Update.FileName + ".zip");
            // Rejects a FileName such as "..\x" that resolves to a path outside the download
            // folder.
            if (!IsWithinDownloadPath(destination))
            {
                _Log.ErrorFormat("V5 Update file name {0} resolves outside the download path.", v5Update.FileName);
                return;
            }
            bool isDownloadSuccess = File.Exists(destination);
            // Downloads when no copy exists or when the update's Date is later than the stored
            // file's last write time; otherwise the stored copy is kept and no notification is
            // sent.
            if (!File.Exists(destination) || (v5Update.Date > (new FileInfo(destination)).LastWriteTime))
            {

                _Log.InfoFormat("Downloading the V5 Update {0}", v5Update.Name);
                // Blocks on Result, so this method returns only after the download call has
                // finished.
                isDownloadSuccess = Task.Run(() =>
                {
                    return _licenceService.DownloadV5Update(DownloadPath, v5Update.FileName, CancellationToken.None, V5Version);
                }).Result;
                if (isDownloadSuccess)
                {
                    _Log.InfoFormat("Downloaded the V5 Update {0}.", v5Update.Name);
                    // Tells the client the named update was downloaded; the failure branch sends
                    // V5UpdateFailed with the error type instead.
                    Client.Send(
                        (int)ClientMessageIndex.V5Update,
                        new object[] { v5Update.Name },
                        NotificationType.Info,
                        NotificationSource.V5Monitor);
                }
                else
                {
                    _Log.InfoFormat("Downloading the V5 Update {0} failed.", v5Update.Name);
                    Client.Send(
                        (int)ClientMessageIndex.V5UpdateFailed,
                        new object[] { v5Update.Name },
                        NotificationType.Error,
                        NotificationSource.V5Monitor);
                }
            }
        }

        /// <summary>
        /// Compares normalised full paths case-insensitively. The base gets exactly one trailing
        /// separator, so with a download folder C:\D\V5Updates the sibling C:\D\V5UpdatesOld\a.zip
        /// fails the prefix C:\D\V5Updates\, while C:\D\V5Updates\a.zip passes.
        /// </summary>
        private static bool IsWithinDownloadPath(string path)
        {
            string baseFolder = Path.GetFullPath(DownloadPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// removes any old updates if present
        /// </summary>
        public static void ClearDownloads()
        {
            try
            {
                // Deletes the whole download folder, including the Updates subfolder, then
                // recreates it empty; nothing happens if the folder is missing, and any failure is
                // only logged.
                if (!string.IsNullOrEmpty(DownloadPath) && Directory.Exists(DownloadPath))
                {
                    Directory.Delete(DownloadPath, true);
                    Directory.CreateDirectory(DownloadPath);
                }
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
            }
        }

        /// <summary>
        /// extracts all files in ziped folder
        /// </summary>
        /// <param name="v5Updates"></param>
        /// <returns></returns>
        public static bool ExtractZipFiles(IList<V5UpdateInfo> v5Updates)
        {
            bool status = false;

            // Requires both a known Updates path and an existing download folder before anything
            // is touched.
            if (string.IsNullOrEmpty(V5UpdateInstallationPath)  || !Directory.Exists(DownloadPath))
            {
                _Log.Error("Invalid Installation Path(s)");
                return false;
            }

            try
            {
                // Starting from an empty Updates folder means only entries from this call's zips
                // are extracted and listed.
                if (Directory.Exists(V5UpdateInstallationPath))
                {
                    Directory.Delete(V5UpdateInstallationPath, true);
                }
                Directory.CreateDirectory(V5UpdateInstallationPath);

                if (v5Updates.Any())
                {
                    // The list is replaced only when updates are given, so an empty update list
                    // leaves earlier entries in place.
                    PatchFileInfoList = new List<PatchFileInfo>();
                    foreach (var update in v5Updates)
                    {
                        var zipFilePath = update.FileName + ".zip";
                        zipFilePath = Path.Combine(DownloadPath, zipFilePath);
                        if (!IsWithinDownloadPath(zipFilePath))
                        {
                            _Log.ErrorFormat("Patch File {0} scheduled for install - outside the download path ", zipFilePath);
                            continue;
                        }
                        if (File.Exists(zipFilePath))
                        {
                            // Extracts the whole zip into the shared Updates folder, then reopens
                            // it to record each entry's relative path with the zip's file name,
                            // e.g. entry "a.msp" from "P1.zip".
                            ZipFile.ExtractToDirectory(zipFilePath, V5UpdateInstallationPath);
                            using (var archive = ZipFile.OpenRead(zipFilePath))
                            {
                                foreach (var entry in archive.Entries)
                                {
                                    PatchFileInfo patchInfo = new PatchFileInfo();
                                    patchInfo.patchFileName = entry.FullName;
                                    patchInfo.patchZipFileName = Path.GetFileName(zipFilePath);
                                    PatchFileInfoList.Add(patchInfo);
                                }
                            }

                            // Success means at least one zip was extracted; missing or out-of-path
                            // zips are only logged and skipped.
                            status = true;
                        }
                        else
                        {
                            _Log.ErrorFormat("Patch File {0} scheduled for install - not found ", zipFilePath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining zips; status keeps whatever the earlier zips
                // set.
                _Log.Error(ex);
            }

            if (!status)
            {
                try
                {
                    // Non-recursive delete, so the Updates folder is removed only when empty;
                    // otherwise the exception is logged.
                    Directory.Delete(V5UpdateInstallationPath);
                }
                catch (Exception ex)
                {
                    _Log.Error(ex);
                }
            }

            return status;
        }

        /// <summary>
        /// installs the extracted V5 patches
        /// </summary>        
        /// <returns></returns>
        public static V5UpdateInstallationInfo InstallV5Update()
        {
            // Returned with default values whenever nothing is installed or any step throws.
            V5UpdateInstallationInfo v5InstallInfo = new V5UpdateInstallationInfo();
            bool status = false;

            if (string.IsNullOrEmpty(V5UpdateInstallationPath))
            {
                _Log.Error("V5UpdateInstallationPath not available.");
                return v5InstallInfo;
            }

            try
            {
                if (Directory.Exists(V5UpdateInstallationPath))
                {

                    // Relies on ExtractZipFiles having filled the static list in this process; a
                    // null list throws here, and the catch logs it and returns the default result.
                    if (PatchFileInfoList.Any())
                    {
                        //create log file 
                        var logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EVVOTIA", "LOGS");
                        if (!Directory.Exists(logFolderPath))
                        {
                            Directory.CreateDirectory(logFolderPath);
                        }

                        // The name carries the local time to the second, so each run writes a
                        // separate msiexec log under CommonApplicationData\EVVOTIA\LOGS.
                        var logFilePath = Path.Combine(logFolderPath, "V5Updates " + DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss") + ".log");
                        //passing all found msp patch file names for install
                        var patches = new StringBuilder();
                        // Every recorded archive entry is joined as a full path with a trailing
                        // ";", e.g. "...\Updates\a.msp;...\Updates\b.msp;", so all are applied in
                        // one msiexec /update call.
                        PatchFileInfoList.ForEach(x => patches.AppendFormat("{0};", System.IO.Path.Combine(V5UpdateInstallationPath, x.patchFileName)));

                        var desArgs = @"/update """ + patches.ToString() + @"""";
                        // /quiet and the hidden window keep the install free of UI, /norestart
                        // defers any reboot, and /l*vx writes a verbose log to the file above.
                        desArgs += @" /norestart /quiet /l*vx """ + logFilePath + @"""";
                        // Line breaks are replaced and the text HTML-encoded before it is logged.
                        _Log.InfoFormat("InstallV5Update with arguments {0}", HttpUtility.HtmlEncode(desArgs.Replace('\n', ' ').Replace('\r', ' ')));
                        var installer = new Process
                        {
                            StartInfo =
                            {
                                WindowStyle = ProcessWindowStyle.Hidden,
                                FileName = "msiexec",
                                Arguments = desArgs
                            }
                        };
                        // Start returns false when no new process was started, and the result then
                        // stays not installed.
                        status = installer.Start();
                        if (status)
                        {
                            // The patches are installed once msiexec exits with 0, or 3010 when they wait for a restart (/norestart).
                            installer.WaitForExit();
                            status = installer.ExitCode == 0 || installer.ExitCode == 3010;
                            if (!status)
                            {
                                _Log.ErrorFormat("Failed to install the V5 updates. msiexec exited with code {0}.", installer.ExitCode);
                            }
                        }

                        if (status)
                        {
                            // Builds the installed list from the recorded entries, one name per
                            // archive entry, so a zip holding two entries contributes its name
                            // twice.
                            v5InstallInfo.installed = status;
                            var patchesInstalled = new List<string>();
                            foreach (PatchFileInfo info in PatchFileInfoList)
                            {
                                // Removes every ".zip" occurrence, turning "P1.zip" into "P1".
                                var filename = info.patchZipFileName.Replace(".zip", string.Empty);
                                patchesInstalled.Add(filename);
                            }

                            // Appends when the result already carries a patches list; otherwise
                            // the new list is used.
                            if (v5InstallInfo.patches == null)
                            {
                                v5InstallInfo.patches = patchesInstalled;
                            }
                            else
                            {
                                v5InstallInfo.patches.AddRange(patchesInstalled);
                            }
                            v5InstallInfo.installedOn = DateTime.Now;
                        }
                    }
                    else
                    {
                        _Log.InfoFormat("No msp files for installation in {0}", HttpUtility.HtmlEncode(V5UpdateInstallationPath.Replace('\n', ' ').Replace('\r', ' ')));
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
            }
            return v5InstallInfo;
        }
    }

    /// <summary>
    /// Decides which updates apply to the installed components and drives V5UpdateService; its
    /// fields are filled by GetV5Updates and read by the later download step.
    /// </summary>
    public class V5UpdateManager
    {
        #region Variable(s)
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Default doc service address, used when the EVVOTIADocService app setting is missing or
        /// empty.
        /// </summary>
        private const string EVVOTIADocService = "https://docs.example/DocService/DocService.svc";
        // Connected until the doc service is asked and fails: without a V5 client nothing is asked.
        private bool _connectedToDocService = true;
        private bool _v5ClientExists;
        private bool _duExists;
        private bool _dsExists;
        /// <summary>
        /// Replaced by the settings value on each GetInstallationType call; null makes the
        /// architecture filter skip the x64 check.
        /// </summary>
        private bool? _isV5x64 = false;        
        private string _v5Version = string.Empty;
        private ILicenceService _licenceService;
        #endregion

        #region Property(s)
        /// <summary>
        /// get internet status
        /// </summary>
        public bool ConnectedToDocService { get { return _connectedToDocService; } }
        /// <summary>
        /// get is v5 installed
        /// </summary>
        public bool V5ClientExists { get { return _v5ClientExists; } }
        /// <summary>
        /// get is du installed
        /// </summary>
        public bool DUExists { get { return _duExists; } }
        /// <summary>
        /// get is ds installed
        /// </summary>
        public bool DSExists { get { return _dsExists; } }
        /// <summary>
        /// get is v5x64 installed
        /// </summary>
        public bool? IsV5x64 { get { return _isV5x64; } }
        /// <summary>
        /// get V5 version installed
        /// </summary>
        public string V5Version { get { return _v5Version; } }
        /// <summary>
        /// get licence service object
        /// </summary>
        public ILicenceService licenceService { get { return _licenceService; } }
        #endregion

        #region function(s)
        /// <summary>
        ///This function returns the LicenceService after initializing a LicenceService
        ///object
        /// </summary>        
        private ILicenceService GetLicenceService(string licenceNumber)
        {
            LicenceService licenceService = null;
            string docWebUrl = string.IsNullOrEmpty(ConfigurationManager.AppSettings["EVVOTIADocService"]) ? EVVOTIADocService : ConfigurationManager.AppSettings["EVVOTIADocService"];
            int licenceNo;
            // Keeps only the digits before parsing, so "AB-0042" gives 42; no digits, or a number
            // too large for int, leaves 0 and no service is created.
            int.TryParse(new string(licenceNumber.ToCharArray().Where(char.IsDigit).ToArray()), out licenceNo);
            Log.DebugFormat("V5UpdateManager::licenceNo - {0}.", licenceNo.ToString());
            if (licenceNo > 0 && !string.IsNullOrEmpty(docWebUrl))
            {
                licenceService = new LicenceService(licenceNo, string.Empty, docWebUrl);
            }
            return licenceService;
        }

        /// <summary>
        /// This method will install V5 updates
        /// </summary>
        /// <param name="v5Updates"></param>
        public V5UpdateInstallationInfo InstallV5Updates(IList<V5UpdateInfo> v5Updates)
        {
            // Keeps default values when no zip could be extracted.
            V5UpdateInstallationInfo installInfo = new V5UpdateInstallationInfo();
            //downloaded files are extracted and added as patch  
            if (V5UpdateService.ExtractZipFiles(v5Updates))
            {
                Log.InfoFormat("InstallV5Updates - Updates Extracted - Ready for Install");
                //patches updated from extracted folder
                installInfo = V5UpdateService.InstallV5Update();

            }
            else
            {
                Log.InfoFormat("InstallV5Updates - No Updates Extracted");
            }

            return installInfo;
        }

        /// <summary>
        /// This method will get V5 updates
        /// </summary>
        /// <param name="licenceNumber"></param>
        public IList<V5UpdateInfo> GetV5Updates(string licenceNumber)
        {
            Log.Info("V5UpdateManager::GetV5Updates started.");
            // Refreshes the installed-component flags used below and later by DownloadV5Updates.
            GetInstallationType();
            if (V5ClientExists)
            {
                _v5Version = V5Settings.V5Version;
                // Lower-cases and removes every "v", so "V5.2" becomes "5.2". When neither V5 nor
                // DU is found, the version is not set here and keeps its earlier value.
                _v5Version = _v5Version.ToLower().Replace("v", string.Empty);
            }
            else if (DUExists)
            {
                _v5Version = V5Settings.DUVersion;
                _v5Version = _v5Version.ToLower().Replace("v", string.Empty);
            }
            if (!string.IsNullOrEmpty(V5Version))
            {
                // Stored in the field, so DownloadV5Updates later downloads through this same
                // service.
                _licenceService = GetLicenceService(licenceNumber);
                if (licenceService != null)
                {
                    String v5PatchCode;
                    String duPatchCode;
                    String dsPatchCode;
                    EVVOTIASettingsProvider settingsProvider = new EVVOTIASettingsProvider();
                    // The latest patch codes known locally are sent with the query; a null code is
                    // logged as "N/A".
                    v5PatchCode = settingsProvider.GetLatestV5PatchCode;
                    duPatchCode = settingsProvider.GetLatestDUPatchCode;
                    dsPatchCode = settingsProvider.GetLatestDSPatchCode;
                    Log.InfoFormat("V5UpdateManager::GetAvailableV5Updates started. V5 Patch Code {0}", v5PatchCode == null ? "N/A" : v5PatchCode);
                    Log.InfoFormat("V5UpdateManager::GetAvailableV5Updates started. DU Client Patch Code {0}", duPatchCode == null ? "N/A" : duPatchCode);
                    Log.InfoFormat("V5UpdateManager::GetAvailableV5Updates started. DU Service Patch Code {0}", dsPatchCode == null ? "N/A" : dsPatchCode);

                    // Blocks on Result until the doc service answers.
                    IList<V5UpdateInfo> v5Updates = licenceService.GetAvailableV5Updates(V5Version, v5PatchCode, duPatchCode, dsPatchCode , IsV5x64).Result;

                    Log.InfoFormat("V5UpdateManager::GetAvailableV5Updates. Updates Available {0}", v5Updates != null ? v5Updates.Count() : 0);
                    if (v5Updates != null && v5Updates.Any())
                    {
                        //filter all the patches which are already installed
                        try
                        {
                             var installedPatches = EVVOTIA.V5.Shared.Settings.Manager.UsageStatsManager.GetV5Updates();
                            if (installedPatches != null && installedPatches.Any())
                            {
                                // Drops updates whose V5UpdateRefId equals an installed patch code
                                // parsed as a GUID. If any code is not a valid GUID, Guid.Parse
                                // throws, the catch logs it and the unfiltered list is kept.
                                v5Updates = v5Updates.Where(p => !installedPatches.Any(x => Guid.Parse(x.Code) == p.V5UpdateRefId)).ToList();
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Error("Unable to get installed patches.", ex);
                        }

                        // These filters use the installed versions from settings: without a DU
                        // version all DU client and DU service updates are removed, and without a
                        // V5 client version all V5 client updates are removed.
                        if (string.IsNullOrEmpty(settingsProvider.DUVersion))
                        {
                            v5Updates = v5Updates.Where(p => !p.DUClient && !p.DUService).ToList();
                        }
                        if (string.IsNullOrEmpty(settingsProvider.V5ClientVersion))
                        {
                            v5Updates = v5Updates.Where(p => !p.V5Client).ToList();
                        }
                        // Sorted by SeqNo for the caller.
                        v5Updates = v5Updates.OrderBy(x => x.SeqNo).ToList();
                    }
                    // Connection state is refreshed only when a licence service was created and
                    // queried.
                    _connectedToDocService = licenceService.ConnectedToDocService;
                    return v5Updates;
                }
            }
            // Null when no installed version is found or the licence number yields no service.
            return null;
        }

        /// <summary>
        /// This method will download V5 updates
        /// </summary>
        /// <param name="v5Updates"></param>
        public bool DownloadV5Updates(string licenceNumber, IList<V5UpdateInfo> v5Updates)
        {
            Log.Info("V5UpdateManager::DownloadV5Updates started.");
            bool status = false;
            if (v5Updates != null && v5Updates.Any())
            {
                // Get the updates that are applicable for the install.
                IList<V5UpdateInfo> applicableV5Updates = GetV5UpdatesByInstallationType(v5Updates.ToList());
                if (applicableV5Updates != null && applicableV5Updates.Any())
                {
                    // True as soon as one applicable update exists; it does not reflect individual
                    // downloads, whose outcome is reported only through client notifications.
                    status = true;
                    // Uses the licence service set by GetV5Updates, so that call must come first.
                    V5UpdateService updateService = new V5UpdateService(licenceService);
                    foreach (V5UpdateInfo v5Update in applicableV5Updates)
                    {
                        if (v5Update != null)
                        {
                            Log.InfoFormat("V5UpdateManager::DownloadV5Updates for {0} started.", v5Update.Name);
                            // Copies this manager's version into the static property read by the
                            // download call.
                            V5UpdateService.V5Version = V5Version;
                            updateService.DownloadV5Update(v5Update);
                            Log.InfoFormat("V5UpdateManager::DownloadV5Updates for {0} completed.", v5Update.Name);
                        }
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// This function helps in verifying if V5 is just installed or both V5 and DU are installed.
        /// </summary>
        private void GetInstallationType()
        {
            // Paths from settings decide which components count as installed; an empty path means
            // not installed.
            EVVOTIASettingsProvider jsp = new EVVOTIASettingsProvider();
            _v5ClientExists = !string.IsNullOrEmpty(jsp.V5ClientPath);
            _duExists = !string.IsNullOrEmpty(jsp.DUPath);
            _dsExists = !string.IsNullOrEmpty(jsp.DUSPath);
            _isV5x64 = jsp.IsV5x64;
        }

        /// <summary>
        /// This function helps in downloading updates based on the type of installation
        /// </summary>
        /// <param name="v5Updates">V5 updates from DocWeb services</param>
        /// <returns>List of applicable V5 updates to be downloaded</returns>
        private IList<V5UpdateInfo> GetV5UpdatesByInstallationType(List<V5UpdateInfo> v5Updates)
        {
            Log.InfoFormat("V5UpdateManager::GetV5UpdatesByInstallationType started.");
            // With a known architecture, keeps updates whose V5Client flag equals whether the
            // client is installed and whose x64 flag matches; otherwise only the V5Client flag is
            // compared. Without a client, updates not flagged V5Client pass this step. The first
            // branch stays a deferred query, evaluated when used below.
            IEnumerable<V5UpdateInfo> v5ApplicableUpdates = IsV5x64.HasValue ?
                v5Updates.Where(f => f.V5Client == V5ClientExists && f.x64 == IsV5x64.Value) : v5Updates.Where(f => f.V5Client == V5ClientExists).ToList();
            // When DU is installed, adds DU client or service updates not already picked above.
            // Example with client installed, x64 true and DU installed: A (V5Client, x64) is
            // picked first, B (V5Client, not x64) is dropped, C (DUClient only) comes from this
            // step. V5 picks precede DU picks, so SeqNo order may not hold.
            List<V5UpdateInfo> duApplicableUpdates = v5Updates.Where(f => DUExists && (f.DUClient || f.DUService)).Except(v5ApplicableUpdates).ToList();
            List<V5UpdateInfo> applicableUpdates = new List<V5UpdateInfo>();
            applicableUpdates.AddRange(v5ApplicableUpdates);
            applicableUpdates.AddRange(duApplicableUpdates);
            Log.InfoFormat("V5UpdateManager::GetV5UpdatesByInstallationType completed.");
            return applicableUpdates;
        }

        /// <summary>
        /// This function clears all the downloaded files
        /// </summary>
        public void ClearDownloads()
        {
            // Deletes and recreates the shared download folder used by all update downloads.
            V5UpdateService.ClearDownloads();
        }

        #endregion

    }
}
