/*
 * Lists, downloads and opens Volume Forecast report files for an Excel add-in. GetVfrFiles fetches
 * the server list into VfrFiles with every entry flagged New, and GetCachedVfrFiles then merges
 * the files already in the local report folder into that same dictionary. GetCachedVfrFiles should
 * run after GetVfrFiles, because GetVfrFiles replaces the dictionary outright. OpenVfrFile looks a
 * name up in VfrFiles, downloads the file behind a waiting dialog when the local copy is missing,
 * stale or empty, then opens it in the hosting Excel or through the shell. Failures come back as
 * ErrorCodes, with the text left in LastMessage and LastError.
 */
using System;
using System.Xml;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.Licencing;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Microsoft.Office.Interop.Excel;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.UI.DefOfSpecs;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.Shared.UI.Styles;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;


namespace TalriVo
{   
    class VFReportManager
    {
        #region  *** Variables ***
        /// <summary>
        /// Static, so the report path chosen in the constructor is shared by every instance.
        /// </summary>
        private static readonly IJATOSettingsProvider _evvotiaSettings = new EVVOTIASettingsProvider();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IUserLicenceProvider _licenceProvider;

        private Microsoft.Office.Interop.Excel.Application _applicationExcel;

        /// <summary>
        /// Static handshake between DownloadFile and its completion handler: the handler sets it
        /// and DownloadFile blocks on it. Every instance shares this one event.
        /// </summary>
        private static AutoResetEvent autoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Static result slot, written by the completion handler and read by DownloadFile once the
        /// wait ends.
        /// </summary>
        private static ErrorCodes retCode = ErrorCodes.Success;

        /// <summary>
        /// The two notification ids are passed to Client.Send and to NotificationManager for the
        /// dialog text.
        /// </summary>
        private const int VfrDownloadBeginNotification = 61027;
        private const int VfrDownloadEndNotification = 61028;
        #endregion

        public VFReportManager(IUserLicenceProvider provider, Application application)
        {
            // Reads the service address from the app config, falling back to the given default
            // URL.
            VFReportEndpoint = _evvotiaSettings.Query<string>(SourceSettings.EVVOTIAApplicationAppConfig, "EVVOTIADocService", "Address", @"https://clientdocuments.example/DocService/DocService.svc");

            _licenceProvider = provider;
            VfrFiles = null;

            // When no report path is configured, it is placed beside the workbook folder.
            if (string.IsNullOrEmpty(_evvotiaSettings.VFReportsPath))
            {
                // The trailing backslash is trimmed so GetParent climbs one level. For example
                // "C:\Data\Workbooks\" becomes "C:\Data\Workbooks", its parent is "C:\Data", and
                // the path becomes "C:\Data\VFReports".
                _evvotiaSettings.VFReportsPath = Path.Combine(Directory.GetParent(_evvotiaSettings.WorkbookPath.TrimEnd('\\')).FullName, "VFReports");
            }

            // Does nothing if the folder already exists, so constructing again is harmless.
            Directory.CreateDirectory(_evvotiaSettings.VFReportsPath);
            _applicationExcel = application;
        }
        #region  *** Properties ***
        public string VFReportEndpoint { get; private set; }
        public Dictionary<string, DocService.RemoteFile> VfrFiles { get; private set; }
        public string LastMessage { get; private set; }
        public string LastError { get; private set; }
        
        #endregion

        internal ErrorCodes GetVfrFiles()
        {
            var result = "";
            try
            {
                // Produces "{endpoint}/GetList/VFR/".
                var requestUrl = $"{VFReportEndpoint}/{"GetList/VFR/"}";
                // A URL rejected by the proxy helper ends the call with NoAccess before any
                // request is sent.
                if (!EVVOTIA.V5.Shared.UI.Styles.UtiHelper.ProxyHelper.ValidateUrl(VFReportEndpoint, true))
                {
                    return ErrorCodes.NoAccess;
                }
                using (var webClient = new WebClient())
                {
                    SetCredentials(webClient);
                    result = webClient.DownloadString(requestUrl);
                    
                    // The response is XML in DataContract form for a list of RemoteFile. It is
                    // read with default reader quotas.
                    var ser2 = new DataContractSerializer(typeof(List<DocService.RemoteFile>));
                    var reader = XmlDictionaryReader.CreateTextReader(Encoding.UTF8.GetBytes(result), new XmlDictionaryReaderQuotas());
                    var remoteFiles = (List<DocService.RemoteFile>)ser2.ReadObject(reader, true);
                    foreach (var file in remoteFiles)
                    {
                        // Every server entry starts as New; GetCachedVfrFiles clears the flag
                        // where a current local copy exists.
                        file.New = true;
                    }
                    // ToDictionary throws on a duplicate DisplayName, which the general catch
                    // turns into NoAccess and leaves VfrFiles unchanged.
                    VfrFiles = remoteFiles.ToDictionary(f => f.DisplayName, f => f);
                }
                return ErrorCodes.Success;
            }
            catch (WebException ex)
            {
                ErrorCodes retcode = ErrorCodes.NoAccess;
                // Only HTTP 401 or 403 becomes AccessDenied; other protocol errors and network
                // failures stay NoAccess.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = (HttpWebResponse)ex.Response;
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                        retcode = ErrorCodes.AccessDenied;
                }
                LastError = "Failed to get Volume Forecast report. " + ex.Message;
                Log.Error("Failed to get Volume Forecast report. ", ex);
                return retcode;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                LastError = $"Failed to get Volume Forecast report. {ex.Message}";
                Log.Error("Failed to get Volume Forecast report. ", ex);
                return ErrorCodes.NoAccess;
            }
        }

        internal ErrorCodes GetCachedVfrFiles()
        {
            try
            {
                var vfrDirectoryFiles = new DirectoryInfo(_evvotiaSettings.VFReportsPath);
                // Hidden files in the report folder are skipped.
                var foundFiles = vfrDirectoryFiles.GetFiles("*.*")
                    .Where(f => !((f.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden))
                    .Select(info => new DocService.RemoteFile(info)).ToList();

                // With no server list (never fetched or failed), the dictionary is built from
                // local files alone, and a duplicate DisplayName throws into the catch.
                if (VfrFiles == null)
                {
                    VfrFiles = foundFiles.ToDictionary(f => f.DisplayName, f => f);
                }
                else
                {
                    foreach (var file in foundFiles)
                    {
                        if (VfrFiles.ContainsKey(file.DisplayName))
                        {
                            // A server entry whose Modified time is no later than the local file's
                            // is already downloaded, so it is no longer New.
                            if (VfrFiles[file.DisplayName].Modified <= file.Modified)
                            {
                                VfrFiles[file.DisplayName].New = false;
                            }
                            // An entry the server marks as not accessible but which exists locally
                            // is flagged Cached.
                            if (!VfrFiles[file.DisplayName].Accessible)
                            {
                                VfrFiles[file.DisplayName].Cached = true;
                            }
                        }
                        else
                        {
                            // Local files unknown to the server are added as they are.
                            VfrFiles.Add(file.DisplayName, file);
                        }
                    }
                }
                return ErrorCodes.Success;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                LastError = $"Failed to get cached Volume Forecast reports. {ex.Message}";
                Log.Error(LastError, ex);
                return ErrorCodes.FileDoesntExist;
            }
        }

        /// <summary>
        /// Bundles the client, URL and target path into the single object argument that
        /// ShowWaitingDialog passes to DownloadFile.
        /// </summary>
        internal class WebDownloadTaskOptions
        {
            #region Constructors

            public WebDownloadTaskOptions()
            {
                WebClient = null;
            }

            #endregion

            #region Public Methods and Properties

            public WebClient WebClient { get; set; }
            public string UrlAddress { get; set; }
            public string Location { get; set; }

            #endregion
        }

        /// <summary>
        /// Runs inside the waiting dialog. It turns WebClient's asynchronous download into a
        /// blocking call by waiting on autoEvent until DownloadFileCompleted fires, and forwards
        /// progress percentages to the dialog.
        /// </summary>
        private ErrorCodes DownloadFile(object obj, CancellationToken cancellationtoken, IProgress<KeyValuePair<int, string>> progress)
        {
            try
            {
                // Any argument other than a WebDownloadTaskOptions holding a client yields
                // NoAccess without downloading.
                if (!(obj is WebDownloadTaskOptions))
                {
                    return ErrorCodes.NoAccess;
                }
                var taskOptions = (WebDownloadTaskOptions)obj;
                if (taskOptions.WebClient == null)
                {
                    return ErrorCodes.NoAccess;
                }
                var currWebClient = taskOptions.WebClient;
                currWebClient.DownloadProgressChanged += delegate (object s, DownloadProgressChangedEventArgs e)
                {
                    // Only the percentage is reported; the text part is null.
                    progress.Report(new KeyValuePair<int, string>(e.ProgressPercentage, null));
                };

                currWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(
                    delegate(object sender, AsyncCompletedEventArgs args) 
                        {
                            // On error the handler maps 401 or 403 to AccessDenied and anything
                            // else to NoAccess; with no error, retCode keeps the Success set
                            // before the download began.
                            if (args.Error != null)
                            {
                                if (args.Error is WebException)
                                {
                                        
                                    WebException ex = args.Error as WebException;

                                    retCode = ErrorCodes.NoAccess;
                                    if (ex.Status == WebExceptionStatus.ProtocolError)
                                    {
                                        var response = (HttpWebResponse)ex.Response;
                                        if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                                            retCode = ErrorCodes.AccessDenied;
                                    }
                                    LastMessage = ex.Message;
                                    LastError = "Failed to get Volume Forecast report. " + ex.Message;
                                    Log.Error(LastError, ex);
                                }
                                else
                                {
                                    LastMessage = args.Error.Message;
                                    LastError = "Failed to get Volume Forecast report. " + args.Error.Message;
                                    Log.Error(LastError, args.Error);
                                    retCode = ErrorCodes.NoAccess;
                                }
                            }
                            // Set on every completion, success or error, so the waiting thread is
                            // always released once the handler runs.
                            autoEvent.Set();
                        });
                // A cancellation already requested returns before any download starts.
                if (cancellationtoken.IsCancellationRequested)
                {
                    return ErrorCodes.NoAccess;
                }
                // Cancelling the token calls CancelAsync on the client. Disposing the registration
                // at the end of the block stops the callback from firing after the method returns.
                using (cancellationtoken.Register(() => taskOptions.WebClient.CancelAsync()))
                {
                    // Reset before starting so a failure left by an earlier download does not
                    // carry over.
                    retCode = ErrorCodes.Success;
                    taskOptions.WebClient.DownloadFileAsync(new Uri(taskOptions.UrlAddress), taskOptions.Location);
                    autoEvent.WaitOne();
                    return retCode;
                }
            }
            catch (WebException ex)
            {
                var retcode = ErrorCodes.NoAccess;
                var response = (HttpWebResponse)ex.Response;
                if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    retcode = ErrorCodes.AccessDenied;

                LastMessage = ex.Message;
                LastError = $"Failed to get Volume Forecast report. {ex.Message}";
                Log.Error(LastError, ex);
                return retcode;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                LastError = "Failed to get Volume Forecast report. " + ex.Message;
                Log.Error(LastError, ex);
                return ErrorCodes.NoAccess;
            }
        }

        /// <summary>
        /// Tries the delete up to 10 times, 100 ms apart, while File.Delete throws. After the last
        /// failure it gives up without throwing.
        /// </summary>
        private void DeleteCancelledDownload(string location)
        {
            const int maxWait = 10;
            for (var i = maxWait; i > 0; --i)
            {
                try
                {
                    File.Delete(location);
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                    continue;
                }
                break;
            }
        }

        public ErrorCodes OpenVfrFile(string name)
        {
            // VfrFiles must already be filled by GetVfrFiles or GetCachedVfrFiles.
            if (!VfrFiles.ContainsKey(name))
            {
                return ErrorCodes.FileDoesntExist;
            }
            try
            {
                DocService.RemoteFile vfr = VfrFiles[name];
                var requestUrl = $"{VFReportEndpoint}/Download/VFR/{vfr.FileName}";
                
                // Requires a provider, a licence number of at least 1, a licence code of exactly
                // 38 characters, and an entry the server marks accessible.
                if (_licenceProvider == null || LicenceNo < 1 || _licenceProvider.GetLicenceNumberAndCode().LicenceCode.Length != 38 || !vfr.Accessible)
                {
                    return ErrorCodes.AccessDenied;
                }

                var filePath = Path.Combine(_evvotiaSettings.VFReportsPath, vfr.FileName);
                // Blocks file names that resolve outside the report folder, such as "..\x.xlsx" or
                // a rooted path.
                if (!IsInsideFolder(_evvotiaSettings.VFReportsPath, filePath))
                {
                    LastError = $"Volume Forecast report name is not valid: {vfr.FileName}";
                    Log.Error(LastError);
                    return ErrorCodes.AccessDenied;
                }
                var fileInfo = new FileInfo(filePath);
                // Downloads when the local copy is missing, empty, or older than the server copy.
                // For example, a server time of 10:00 against a local write time of 09:00 triggers
                // a download.
                if (!fileInfo.Exists || fileInfo.LastWriteTime < vfr.Modified || fileInfo.Length==0)
                {
                    //sending notification
                    Client.Send(VfrDownloadBeginNotification, new object[] { vfr.FileName }, NotificationType.Info, NotificationSource.AddIn, "", LicenceNo);

                    /* download async + spinner */
                    var notificationManager = new NotificationManager(null);
                    // The 0 to 100 range matches WebClient's ProgressPercentage.
                    var options = WaitingDialogOptions.GetWithProgress("Volume Forecast", notificationManager.GetNotificationText(VfrDownloadBeginNotification, UISettings.ISOLanguage, new object[] { vfr.FileName }), 0, 100);

                    // Each download gets a fresh WebClient, so the handlers DownloadFile attaches
                    // do not pile up on one client.
                    var taskOptions = new WebDownloadTaskOptions { WebClient = new WebClient(), UrlAddress = requestUrl, Location = filePath };
                    
                    SetCredentials(taskOptions.WebClient);

                    // Excel's window handle is passed as the dialog's owner. The dialog runs
                    // DownloadFile with taskOptions and returns its ErrorCodes.
                    var retval = StylesManager.ShowWaitingDialog<ErrorCodes>((IntPtr)_applicationExcel.Hwnd, options, DownloadFile, taskOptions);
                    
                    if (retval != ErrorCodes.Success)
                    {
                        // A partial file would carry a fresh write time and so pass the staleness
                        // check next time. Deleting it when the result is the enum's default or
                        // AccessDenied makes the next open download again.
                        if (retval == default(ErrorCodes) || (File.Exists(filePath) && retval == ErrorCodes.AccessDenied))
                        {
                            DeleteCancelledDownload(filePath);
                        }
                        return retval;
                    }
                    // Stamps the server's Modified time on the file, so in the 10:00 example the
                    // check at the top gives 10:00 < 10:00, which is false, and the next open
                    // skips the download.
                    File.SetLastWriteTime(filePath, vfr.Modified);
                    // The end notification is sent only after a successful download.
                    Client.Send(VfrDownloadEndNotification, new object[] { vfr.FileName }, NotificationType.Info, NotificationSource.AddIn, "", LicenceNo);
                }

                string original_extention = Path.GetExtension(filePath);
                // The comparison is case-sensitive, so ".XLSX" falls to the shell branch.
                switch (original_extention)
                {
                    case ".xlsm":
                    case ".xlsx":
                        try
                        {
                            // Opens in the hosting Excel instance, with Type.Missing for every
                            // optional interop argument.
                            _applicationExcel.Workbooks.Open(filePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                            return ErrorCodes.Success;
                        }
                        catch (Exception ex)
                        {
                            LastMessage = ex.Message;
                            LastError = "Failed to open Volume Forecast report in Excel. " + ex.Message;
                            Log.Error(LastError, ex);
                            return ErrorCodes.FailOpen;
                        }
                    default:
                        try
                        {
                            // Any other type is opened with the OPEN verb of its associated
                            // program.
                            var psi = new ProcessStartInfo(filePath)
                            {
                                Arguments = Path.GetFileName(filePath),
                                UseShellExecute = true,
                                WorkingDirectory = Path.GetDirectoryName(filePath),
                                FileName = filePath,
                                Verb = "OPEN"
                            };
                            Process.Start(psi);
                        }
                        catch (Exception ex)
                        {
                            LastMessage = ex.Message;
                            LastError = $"Failed to open Volume Forecast report. {ex.Message}";
                            Log.Error(LastError, ex);
                            return ErrorCodes.FailOpen;
                        }
                        return ErrorCodes.Success;
                }
            }
            catch (WebException ex)
            {
                // Same status mapping as GetVfrFiles: 401 or 403 gives AccessDenied, anything else
                // gives NoAccess.
                ErrorCodes retcode = ErrorCodes.NoAccess;
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = (HttpWebResponse)ex.Response;
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                        retcode = ErrorCodes.AccessDenied;
                }

                LastMessage = ex.Message;
                LastError = $"Failed to get Volume Forecast report. {ex.Message}";
                Log.Error(LastError, ex);
                return retcode;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                LastError = $"Failed to get Volume Forecast report. {ex.Message}";
                Log.Error(LastError, ex);
                return ErrorCodes.NoAccess;
            }
        }

        /// <summary>
        /// Returns 0 when there is no licence provider or no licence, which OpenVfrFile treats as not
        /// licensed.
        /// </summary>
        public int LicenceNo 
        {
            get
            {
                if (_licenceProvider != null)
                    return _licenceProvider.GetLicenceNumberAndCode()?.LicenceNo ?? 0;

                return 0;
            } 
        }

        /// <summary>
        /// Returns true only for paths under the folder. The appended separator stops a sibling
        /// such as "C:\Data\VFReportsOld\a" from matching "C:\Data\VFReports". The comparison
        /// ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the licence number as the user name and the licence code as the password. The
        /// client's credentials are left unchanged when there is no provider or licence info, when
        /// the number is not positive, or when the code is null.
        /// </summary>
        private bool SetCredentials(WebClient client)
        {
            if (_licenceProvider != null)
            {
                var licenceInfo = _licenceProvider.GetLicenceNumberAndCode();
                if (licenceInfo != null)
                {
                    if (licenceInfo.LicenceNo > 0 && licenceInfo.LicenceCode != null)
                    {
                        client.Credentials = new NetworkCredential(licenceInfo.LicenceNo.ToString(), licenceInfo.LicenceCode);
                    }
                }
            }
            return false;
        }
    }
}
