/*
 * Acts as the client for a remote licensing service that lists licensed procedures, checks whether
 * one may run, looks up file dates, translations and available V5 updates, and downloads procedure
 * and update packages. Every query goes through GetFromXMLResponse, which sends an HTTP GET to the
 * configured endpoint with a Basic Authorization header built from the licence number and code,
 * and deserializes the XML reply with DataContractSerializer. Package downloads go through
 * DownloadFile, which saves the response body to a zip on disk. A caller then uses ProcessZipFile
 * to extract the zip and read its manifest.json, and InstallProcedure to copy a file into the
 * install folder and optionally register it with regasm. GetFromXMLResponse keeps the
 * ConnectedToDocService flag up to date, setting it on every response and clearing it on
 * authorization or not-found errors and on exceptions.
 */
using DocService;
using EVVOTIA.V5.V5Monitor.Service.Services;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Each request builds and disposes its own HttpClient, so the Authorization header set on it
    /// never carries over to another call.
    /// </summary>
    public class LicenceService : ILicenceService
    {
        /// <summary>
        /// Logs are written under this class's type name.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These messages are passed as failMsg to GetFromXMLResponse and logged when a call fails.
        /// </summary>
        private static readonly string _failedToGetProcedureInfo = "Failed to get licensed procedure info.";
        private static readonly string _failedToGetProcedures = "Failed to get licensed procedures.";
        private static readonly string _failedToCheckProcedure = "Failed to verify licensed procedure.";
        private static readonly string _failedToDownloadFile = "Failed to download file.";
        private static readonly string _failedToGetProcedureFileDate = "Failed to get licensed procedure file date.";
        private static readonly string _failedToCheckV5Updates = "Failed to verify V5 Updates.";

        private const string Procs = "Procs\\";
        private string _serviceEndpoint;
        /// <summary>
        /// Starts false and changes only inside GetFromXMLResponse; download calls never update it.
        /// </summary>
        private bool _connectedToDocService;
        /// <summary>
        /// Zero or below means no Authorization header is sent at all.
        /// </summary>
        private int _licenceNo;

        /// <summary>
        /// Licence number 0 means requests made through this instance carry no Authorization
        /// header.
        /// </summary>
        public LicenceService(string serviceEndpoint)
            : this(0, string.Empty, serviceEndpoint) { }

        /// <summary>
        /// An empty code still lets a header be sent, but with an empty password part.
        /// </summary>
        private string _licenceCode = string.Empty;

        public LicenceService(int licenceNo, string licenceCode, string serviceEndpoint)
        {
            _licenceNo = licenceNo;
            _licenceCode = licenceCode; // can be empty
            _serviceEndpoint = serviceEndpoint;
        }

        public bool ConnectedToDocService { get { return _connectedToDocService; } }

        public string ServiceEndPoint { get { return _serviceEndpoint; } }

        /// <summary>
        /// Logs the error details of a failed service response.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="errorMessage"></param>
        private async Task ProcessError(HttpResponseMessage message, string errorMessage)
        {
            // Reads the error body so the service's explanation appears in the log.
            var responseString = await message.Content.ReadAsStringAsync();

            // Line breaks are replaced with spaces and the text is HTML-encoded, so each failure
            // stays a single log line.
            _Log.ErrorFormat("{0}. StatusCode={1}. {2}", errorMessage, message.StatusCode, HttpUtility.HtmlEncode(responseString.Replace('\n', ' ').Replace('\r', ' ')));
        }

        /// <summary>
        /// Get licensed procedure information
        /// This includes procedure name and database requirements
        /// </summary>
        /// <param name="procedure"></param>
        /// <returns>Tuple containing start and end dates from the database</returns>
        public async Task<Tuple<DateTime?, DateTime?>> GetProcedureInfo(string procedure)
        {
            // The procedure name is appended to the path as given; on any failure the result is
            // null, the default for Tuple.
            return await GetFromXMLResponse<Tuple<DateTime?, DateTime?>>("/procedureinfo/" + procedure, _failedToGetProcedureInfo);
        }

        /// <summary>
        /// Get the licensed procedures for the user
        /// </summary>
        /// <returns>List of procedures and database info</returns>
        public async Task<IList<ProcedureInfo>> GetLicensedProcedures()
        {
            // get a list of the current procedures
            return await GetFromXMLResponse<IList<ProcedureInfo>>("/procedure", _failedToGetProcedures);
        }

        /// <summary>
        /// Check with the server if the procedure can be run.
        /// This is to prevent the _game at the client end.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Boolean if the procedure can be run</returns>
        public async Task<bool> CanRunProcedure(string name)
        {
            // Because default(bool) is false, any failure, including being offline, reads as
            // "cannot run".
            return await GetFromXMLResponse<bool>("/procedure/" + name, _failedToCheckProcedure);
        }

        /// <summary>
        /// Get last modified date of a procedure file
        /// </summary>
        /// <param name="filename"></param>
        public async Task<DateTime?> GetProcedureFileDate(string filename)
        {
            // Returns null when the call fails or the service has no date.
            return await GetFromXMLResponse<DateTime?>("/procedurefiledate/" + filename, _failedToGetProcedureFileDate);
        }

        /// <summary>
        /// Get INI procedure translation
        /// </summary>
        /// <param name="file"></param>
        /// <param name="method"></param>
        /// <param name="isoLanguage"></param>
        public async Task<string> GetProcedureINITranslation(string file, string method, string isoLanguage)
        {
            // The three values are placed into the query string unencoded, and "failed" is the
            // message logged on error.
            return await GetFromXMLResponse<string>($"/procedureinitranslation/ini?file={file}&method={method}&language={isoLanguage}", "failed");
        }

        /// <summary>
        /// This sets the authorization header for http communication
        /// </summary>
        /// <param name="client"></param>
        /// <returns>true if header was added</returns>
        private bool SetAuthorization(HttpClient client, bool includeLicenceCode = true)
        {
            // if there is no licence number set then there is no Authorization header
            if (client != null && _licenceNo > 0)
            {
                // The header value is "number:code"; for licence 1234 and code "abc" that is
                // "1234:abc", sent as "Basic MTIzNDphYmM=".
                byte[] valueBytes;
                // The code is left out when it is empty or when the caller passes false, as
                // DownloadFile and GetFromXMLResponse do for update URLs.
                if (!string.IsNullOrEmpty(_licenceCode) && includeLicenceCode != false)
                {
                    valueBytes = Encoding.ASCII.GetBytes(_licenceNo.ToString() + ":" + _licenceCode);
                }
                else
                {
                    // The colon is kept, so licence 1234 without a code sends "1234:".
                    valueBytes = Encoding.ASCII.GetBytes(_licenceNo.ToString() + ":" + string.Empty);
                }
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(valueBytes));
                return true;
            }
            // No header is set; the callers in this class ignore the return value.
            return false;
        }

        /// <summary>
        /// Setting the download path
        /// </summary>
        /// <param name="appSetting"></param>
        /// <param name="defaultPath"></param>
        /// <returns></returns>
        public static string DownloadPath(string appSetting, string defaultPath)
        {
            // A missing or empty app setting falls back to defaultPath.
            string downloadPath = string.IsNullOrEmpty(ConfigurationManager.AppSettings[appSetting]) ? defaultPath : ConfigurationManager.AppSettings[appSetting];
            // Environment variables written as %NAME% are expanded before the path is checked.
            downloadPath = Environment.ExpandEnvironmentVariables(downloadPath);
            // Paths containing characters that Path considers invalid are rejected and logged
            // rather than created.
            if (downloadPath.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                if (!Directory.Exists(downloadPath))
                {
                    try
                    {
                        Directory.CreateDirectory(downloadPath);
                        _Log.InfoFormat("Created Download folder {0}.", HttpUtility.HtmlEncode(downloadPath.Replace('\n', ' ').Replace('\r', ' ')));
                    }
                    catch (Exception e)
                    {
                        _Log.ErrorFormat("Unable to create Download folder {0}.", HttpUtility.HtmlEncode(downloadPath.Replace('\n', ' ').Replace('\r', ' ')), e);
                        // An empty string is the failure signal for callers, both here and for an
                        // invalid path.
                        return string.Empty;
                    }
                }
                return downloadPath;
            }
            else
            {
                _Log.ErrorFormat("Invalid Download Path: {0}", HttpUtility.HtmlEncode(downloadPath.Replace('\n', ' ').Replace('\r', ' ')));
                return string.Empty;
            }
        }

        /// <summary>
        /// Download a procedure from the server
        /// </summary>
        /// <param name="dirPath" type="string">Download directory</param>
        /// <param name="name" type="string">Name of procedure</param>
        /// <param name="token" type="CancellationToken">Cancellation token</param>
        /// <param name="v5Version" type="string">The v5 version</param>
        /// <returns type="Task<bool>">True if successful, false otherwise</returns>
        public async Task<bool> DownloadProcedure(string dirPath, string name, CancellationToken token, string v5Version = null)
        {
            // For name "Foo" and no version this requests "/procedure/Foo/package" and saves it as
            // dirPath\Foo.zip, which ProcessZipFile later opens by the same name.
            string url = string.Format("/procedure/{0}/package" + (v5Version != null ? "?version=" + v5Version : ""), name);
            string fullFilename = Path.Combine(dirPath, name + ".zip");

            return await DownloadFile(url, fullFilename, token);
        }

        /// <summary>
        /// Processes the zip file and deletes all previous procedures.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public List<Models.Manifest> ProcessZipFile(string sourcePath, string name)
        {
            // Stays null when the package has no manifest.json, so null means either no manifest
            // or a failure.
            List<Models.Manifest> manifestList = null;
            try
            {
                // Files are extracted into a folder named after the package, next to the zip in
                // sourcePath.
                var targetPath = Path.Combine(sourcePath, name);
                if (Directory.Exists(targetPath))
                {
                    try
                    {
                        DirectoryInfo directory = new DirectoryInfo(targetPath);
                        // Only files at the top of the folder are deleted; subfolders and their
                        // contents are left in place.
                        foreach (var file in directory.GetFiles())
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is logged and extraction is still attempted.
                        _Log.ErrorFormat("Unable to delete file in {0}. ", targetPath, ex);
                    }
                }
                else
                {
                    Directory.CreateDirectory(targetPath);
                }

                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(sourcePath, name + ".zip")))
                {
                    // A trailing separator is added so the prefix test below cannot match a
                    // sibling folder; with target "C:\d\Foo", the path "C:\d\Foo2\x" does not
                    // start with "C:\d\Foo\".
                    string targetRoot = Path.GetFullPath(targetPath);
                    if (!targetRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        targetRoot += Path.DirectorySeparatorChar;
                    }

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Each entry is resolved to its full path under the target; entries that
                        // resolve outside it are skipped by this loop.
                        var fileVal = Path.GetFullPath(Path.Combine(targetPath, entry.FullName));
                        if (!fileVal.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        // An existing file with a length above zero is deleted before extraction,
                        // since ExtractToDirectory without overwrite throws when a target file
                        // already exists.
                        if (!(!File.Exists(fileVal) || new FileInfo(fileVal).Length <= 0))
                        {
                            File.Delete(fileVal);
                        }
                    }
                }

                // Extracts the whole archive into the target folder.
                ZipFile.ExtractToDirectory(Path.Combine(sourcePath, name + ".zip"), targetPath);
                //Retrieve the list of json and dll files from the zip
                String fileData = Path.Combine(targetPath, "manifest.json");
                // Only a manifest.json at the root of the package is read.
                if (File.Exists(fileData))
                {
                    using (var r = new StreamReader(fileData))
                    {
                        string json = r.ReadToEnd();
                        // An empty manifest returns null directly.
                        if (String.IsNullOrEmpty(json))
                        {
                            return null;
                        }
                        // The manifest is a JSON array of Models.Manifest entries.
                        manifestList = JsonConvert.DeserializeObject<List<Models.Manifest>>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here logs the error, deletes the downloaded zip and returns null.
                _Log.ErrorFormat("Error in ProcessZipFile {0}.", name + ".zip", ex);
                File.Delete(Path.Combine(sourcePath, name + ".zip"));
                return null;
            }
            return manifestList;
        }

        /// <summary>
        /// Moves file from source to target folders
        /// </summary>
        /// <param name="sourcePath">Source folder path</param>
        /// <param name="fileName">File name</param>
        /// <param name="installPath">Install path</param>
        /// <param name="register" type="bool">register dll components</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool InstallProcedure(string sourcePath, string fileName, string installPath, bool register)
        {
            try
            {
                // Overwrites any existing file; the install folder must already exist or the copy
                // throws and false is returned.
                File.Copy(Path.Combine(sourcePath, fileName), Path.Combine(installPath, fileName), true);

                //Register the dll 
                if (register)
                {
                    // Registers the copy in installPath, not the source file, and the result of
                    // registration becomes the result of the install.
                    return RegisterProcedureDLLs(installPath, fileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to install procedure.", ex);
                return false;
            }
        }

        /// <summary>
        /// Register new dll(s) when a procedure gets updated
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="fileName"></param>
        private bool RegisterProcedureDLLs(string sourcePath, string fileName)
        {
            var fileVal = Path.Combine(sourcePath, fileName);
            if (File.Exists(fileVal))
            {
                try
                {
                    // "regasm" must be found on the process search path; /codebase and /tlb are
                    // passed with the quoted file path.
                    var process = Process.Start("regasm", "\"" + fileVal + "\" /codebase /tlb");
                    // Blocks until regasm finishes, so the exit code can be checked.
                    process.WaitForExit();

                    if (process.ExitCode == 0)
                    {
                        _Log.InfoFormat("Successfully registered {0}.", HttpUtility.HtmlEncode(fileVal.Replace('\n', ' ').Replace('\r', ' ')));
                        return true;
                    }
                    else
                    {
                        _Log.ErrorFormat("Failed to register {0}. Exit Code = {1}", HttpUtility.HtmlEncode(fileVal.Replace('\n', ' ').Replace('\r', ' ')), process.ExitCode);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _Log.ErrorFormat("Failed to register {0}", HttpUtility.HtmlEncode(fileVal.Replace('\n', ' ').Replace('\r', ' ')));
                    _Log.Error("RegisterProcedureDLLs error", ex);
                    return false;
                }
            }
            // A missing file is logged at Info level and still reports failure.
            _Log.Info("File not found: " + HttpUtility.HtmlEncode(fileVal.Replace('\n', ' ').Replace('\r', ' ')));
            return false;
        }

        /// <summary>
        /// Uninstalls a procedure by deleting the files
        /// </summary>
        /// <param name="installPath">Install path</param>
        /// <param name="fileName">File name</param>
        /// <returns>True if successful</returns>
        public bool UninstallProcedure(string installPath, string fileName)
        {
            try
            {
                // File.Delete does not throw for a file that is not there, so uninstalling a
                // missing file returns true.
                File.Delete(Path.Combine(installPath, fileName));
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Failed to uninstall procedure.", ex);
                return false;
            }
        }

        /// <summary>
        /// Downloads a file
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fullFilename"></param>
        /// <param name="token">Cancellation token</param>
        /// <returns></returns>
        private async Task<bool> DownloadFile(string url, string fullFilename, CancellationToken token)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // The relative URL is appended directly to the configured endpoint.
                    var serviceEndpoint = _serviceEndpoint + url;

                    // If either URL check fails, the method returns false without logging.
                    if (URLValidator.ValidateURL(serviceEndpoint))
                    {
                        if (URLValidator.ValidateHost(serviceEndpoint))
                        {
                            bool includeLicenceCode = true;
                            // Update downloads send only the licence number, with an empty code.
                            if (serviceEndpoint.Contains("v5update"))
                            {
                                includeLicenceCode = false;
                            }

                            SetAuthorization(client, includeLicenceCode);
                            using (var result = await client.GetAsync(serviceEndpoint, token).ConfigureAwait(false))
                            {
                                // Only status 200 counts as success; any other status is logged
                                // with the URL and returns false.
                                if (result.StatusCode == HttpStatusCode.OK)
                                {
                                    _Log.DebugFormat("LicenceService: Proc download uri {0}", HttpUtility.HtmlEncode(serviceEndpoint.Replace('\n', ' ').Replace('\r', ' ')));
                                    using (Stream stream = await result.Content.ReadAsStreamAsync())
                                    {
                                        using (FileStream fileStream = new FileStream(fullFilename, FileMode.Create, FileAccess.Write))
                                        {
                                            // The whole response body is read into one buffer and
                                            // then written to the file in a single call.
                                            byte[] file = new byte[stream.Length];
                                            stream.Read(file, 0, (int)stream.Length);
                                            fileStream.Write(file, 0, file.Length);
                                            stream.Close();
                                        }
                                    }

                                    // A file that is missing or has zero length after writing is
                                    // treated as a failed download.
                                    if (File.Exists(fullFilename) && new FileInfo(fullFilename).Length > 0)
                                    {
                                        // success
                                        return true;
                                    }
                                    else
                                    {
                                        _Log.ErrorFormat("Unable to save the file {0} on to the system or file corrupted", HttpUtility.HtmlEncode(fullFilename.Replace('\n', ' ').Replace('\r', ' ')));
                                        return false;
                                    }
                                }
                                _Log.ErrorFormat("Error getting the {0} Component. StatusCode - {1}", HttpUtility.HtmlEncode(url.Replace('\n', ' ').Replace('\r', ' ')), result.StatusCode.ToString());
                                return false;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Cancellation through the token also lands here, is logged and returns false.
                _Log.Error(_failedToDownloadFile, ex);
                return false;
            }
        }

        public async Task<IList<V5UpdateInfo>> GetAvailableV5Updates(string version, string v5clientpatchcode, string duclientpatchcode, string duservicepatchcode, bool? isx64Bit)
        {
            // The current version is always sent, and each patch code is added only when it is not
            // empty.
            string url = "/v5update?version=";
            url += version; // Current Version

            url += string.IsNullOrEmpty(v5clientpatchcode) ? string.Empty : "&v5clientpatchcode=" + v5clientpatchcode;
            url += string.IsNullOrEmpty(duclientpatchcode) ? string.Empty : ("&duclientpatchcode=" + duclientpatchcode);
            url += string.IsNullOrEmpty(duservicepatchcode) ? string.Empty : ("&duservicepatchcode=" + duservicepatchcode);
            // The flag is always present; null gives an empty value and true gives "True". For
            // version "5", client patch code "{ABC}" and true the final URL is
            // "/v5update?version=5&v5clientpatchcode=ABC&isx64Bit=True".
            url += "&isx64Bit=" + (isx64Bit == null ? string.Empty : isx64Bit.ToString());

            // Remove braces as it causes issues / reject request on Service end.
            url = url.Replace("{", string.Empty);
            url = url.Replace("}", string.Empty);

            // Because the URL contains "v5update", this request is sent without the licence code.
            return await GetFromXMLResponse<IList<V5UpdateInfo>>(url, _failedToCheckV5Updates);
        }

        /// <summary>
        /// Download a v5update from the server
        /// </summary>
        /// <param name="dirPath" type="string">Download directory</param>
        /// <param name="name" type="string">Name of procedure</param>
        /// <param name="token" type="CancellationToken">Cancellation token</param>
        /// <param name="v5Version" type="string">The v5 version</param>
        /// <returns type="Task<bool>">True if successful, false otherwise</returns>
        public async Task<bool> DownloadV5Update(string dirPath, string name, CancellationToken token, string v5Version = null)
        {
            // Same as DownloadProcedure but on the update path; because the URL contains
            // "v5update", DownloadFile sends only the licence number.
            string url = string.Format("/v5update/{0}/package" + (v5Version != null ? "?version=" + v5Version : ""), name);
            string fullFilename = Path.Combine(dirPath, name + ".zip");

            return await DownloadFile(url, fullFilename, token);
        }

        /// <summary>
        /// Base function to make API calls and expects XML response
        /// All primary service calls go through this function.
        /// This function has been created to keep the api signature clean and simple.
        /// </summary>
        /// <typeparam name="T">Response Type</typeparam>
        /// <param name="url"></param>
        /// <param name="failMsg"></param>
        /// <returns></returns>
        private async Task<T> GetFromXMLResponse<T>(string url, string failMsg)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // If either URL check fails, no request is made, the flag is left unchanged
                    // and default(T) is returned.
                    var serviceEndpoint = _serviceEndpoint + url;
                    if (URLValidator.ValidateURL(serviceEndpoint))
                    {
                        if (URLValidator.ValidateHost(serviceEndpoint))
                        {
                            bool includeLicenceCode = true;
                            if (serviceEndpoint.Contains("v5update"))
                            {
                                includeLicenceCode = false;
                            }

                            SetAuthorization(client, includeLicenceCode);
                            using (var response = await client.GetAsync(serviceEndpoint))
                            {
                                // Any response counts as reaching the service, even an error
                                // status.
                                _connectedToDocService = true;
                                if (response.IsSuccessStatusCode)
                                {
                                    var responseString = await response.Content.ReadAsStringAsync();
                                    string result = responseString;
                                    // The XML root element must match the data contract name of T,
                                    // since verifyObjectName is true; a mismatch throws and is
                                    // handled by the catch below.
                                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(T));
                                    // The reader uses default quotas, which limit how large a
                                    // reply can be read.
                                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(Encoding.UTF8.GetBytes(result), new XmlDictionaryReaderQuotas());
                                    return (T)dataContractSerializer.ReadObject(reader, true);
                                }
                                else
                                {
                                    // Only 401 and 404 clear the flag; other error statuses such
                                    // as 500 leave it true.
                                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.NotFound)
                                    {
                                        // license can't be found on doc service via licence no/code key, or Url is not found.
                                        _connectedToDocService = false;
                                    }
                                    await ProcessError(response, failMsg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error(failMsg, ex);
                // Any exception, including a deserialization failure, marks the service as not
                // connected.
                _connectedToDocService = false; // assume off-line mode
            }
            // Failure yields default(T): null for lists, strings, tuples and nullable dates, and
            // false for bool.
            return default(T);
        }
    }
}
