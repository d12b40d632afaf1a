/*
 * Talks to a licensed document service over HTTP to check access to its WLTP and Tax features,
 * fetch access tokens, and download and unpack component packages. Every request joins the
 * configured endpoint with a relative path and gets a Basic authorization header from
 * SetAuthorization. The header is built from the licence number and code supplied by the licence
 * provider. JSON and XML replies go through two generic helpers, which return null or default
 * instead of throwing. Downloaded zip files are saved to disk, and InstallComponent then extracts
 * them into a folder that is emptied first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using DocService;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using log4net;

namespace TalriVo
{
	public class LicenceService : ILicenceService
	{
		private static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Base address that each relative request path is appended to, with no separator added, so
		/// paths here start with a slash.
		/// </summary>
		private string _serviceEndpoint;
        private IUserLicenceProvider _licenceProvider;
        /// <summary>
        /// Shared across all instances and used only to read the document service address that
        /// SetAuthorization checks.
        /// </summary>
        private static readonly IJATOSettingsProvider _evvotiaSettings = new EVVOTIASettingsProvider();
		private static readonly string _failedToCheckWLTP = "Failed to verify WLTP API access";
		private static readonly string _failedToGetWltpToken = "Failed to get WLTP API token";
		private static readonly string _failedToGetTaxToken = "Failed to get Tax API token";
		private static readonly string _failedToDownloadComponent = "Failed to download component";
		private static readonly string _failedToInstallComponent = "Failed to install V5 component";
		private static readonly string _failedToCheckTAX = "Failed to verify Tax API access";
		/// <summary>
		/// Called before each request is authorized; the short constructor passes an empty lambda,
		/// so nothing is checked by default.
		/// </summary>
		private readonly Action _validateProxy;

		/// <summary>
		/// Set to true as soon as either Get helper receives any HTTP response, even an error
		/// status; only the XML helper's catch sets it back to false.
		/// </summary>
		private bool _connectedToDocService;

		/// <summary>
		/// Uses the default UserLicenceProvider and skips proxy validation.
		/// </summary>
		public LicenceService(string serviceEndpoint) : this(serviceEndpoint, new UserLicenceProvider(), () => { })
		{
		}

		public LicenceService(string serviceEndpoint, IUserLicenceProvider licenceProvider, Action validateProxy)
		{
			_serviceEndpoint = serviceEndpoint;
			_licenceProvider = licenceProvider;
			_validateProxy = validateProxy;
		}

		public bool ConnectedToDocService => _connectedToDocService;

		public string ServiceEndPoint => _serviceEndpoint;

	    /// <summary>
	    /// Replaces newlines in the body with spaces and HTML-encodes it, so each failed response
	    /// is logged as one line with its status code.
	    /// </summary>
	    private async Task ProcessError(HttpResponseMessage message, string errorMessage)
	    {
		    var responseContent = await message.Content.ReadAsStringAsync();
		    _Log.ErrorFormat("{0}. StatusCode={1}. {2}", errorMessage, message.StatusCode, HttpUtility.HtmlEncode(responseContent.Replace('\n',' ').Replace('\r',' ')));
	    }

        /// <summary>
        /// With v5Version "5.1" the request path is "/WLTP?version=5.1"; with null it is "/WLTP".
        /// The caller gets null on any failure or non-success status.
        /// </summary>
        public async Task<RemoteFile> CanAccessWLTP(string v5Version = null)
        {
            try
            {
				string wltpUri = "/WLTP";
				string versionURI = (v5Version != null) ? "?version=" + v5Version : "";
				string url = wltpUri + versionURI;
                return await GetFromJSONResponse<RemoteFile>(url, _failedToCheckWLTP);
            }
            catch (Exception e)
            {
                _Log.Error(_failedToCheckWLTP, e);
            }
            return null;
        }

        /// <summary>
        /// Runs the proxy callback and validates the configured service address before reading
        /// credentials. Either check can throw, and the calling helper's catch handles it.
        /// </summary>
        private bool SetAuthorization(HttpClient client)
        {
            _validateProxy?.Invoke();
            ProxyHelper.ValidateUrl(_evvotiaSettings.Query(SourceSettings.ApplicationWide, "EVVOTIADocService", "Address", "https://documents.example/DocService/DocService.svc"), true);
            UserLicence loginModel = _licenceProvider.GetLicenceNumberAndCode();

            // Returns false and sets no header when the licence is missing, its number is not
            // positive, or its code is null. The helpers send the request either way.
            if (client != null && loginModel != null && loginModel.LicenceNo > 0 && loginModel.LicenceCode != null)
            {
                // For licence 42 and code "abc", "42:abc" is ASCII-encoded and then Base64-encoded
                // into the Basic credential.
                var byteArray = Encoding.ASCII.GetBytes(loginModel.LicenceNo.ToString() + ":" + loginModel.LicenceCode);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray)); 
                return true;
            }
            return false;
        }

        public async Task<AccessInfo> GetWLTPToken(string v5Version = null)
        {
            try
            {
				string wltpUri = "/WLTP/Token";
				string versionURI = (v5Version != null) ? "?version=" + v5Version : "";
				string url = wltpUri + versionURI;
				return await GetFromJSONResponse<AccessInfo>(url, _failedToGetWltpToken);
            }
            catch (Exception e)
            {
                _Log.Error(_failedToGetWltpToken, e);
            }
            return null;
        }

        /// <summary>
        /// The result is a nullable pair, so null means either a failed request or a JSON body of
        /// null.
        /// </summary>
        public async Task<KeyValuePair<string, Token>?> GetTaxToken()
        {
            try
            {
	            return await GetFromJSONResponse<KeyValuePair<string, Token>?>("/TAX/Token", _failedToGetTaxToken);
            }
            catch (Exception e)
            {
                _Log.Error(_failedToGetTaxToken, e);
            }
			return null;
		}

        /// <summary>
        /// The Tax check reads an XML data-contract reply, while the WLTP check reads JSON.
        /// </summary>
        public async Task<RemoteFile> CanAccessTax()
        {
            try
            {
				return await GetFromXMLResponse<RemoteFile>("/TAX", _failedToCheckTAX);
            }
            catch (Exception e)
            {
                _Log.Error(_failedToCheckTAX, e);
            }
            return null;
        }

        /// <summary>
        /// Saves the Tax package to dirPath/fileName. Returns false instead of throwing, including
        /// when the token cancels the request.
        /// </summary>
        public async Task<bool> DownloadTAXComponent(string dirPath, string fileName, CancellationToken token)
		{
			try
			{
	            string fullFileName = Path.Combine(dirPath, fileName);
	            return await DownloadFile("/tax/package", fullFileName, token);
			}
			catch (Exception e)
			{
                _Log.Error(_failedToDownloadComponent, e);
                return false;
            }
        }

        public async Task<bool> DownloadWLTPComponent(string dirPath, string fileName, CancellationToken token, string v5Version = null)
        {
			try
			{
				string wltpUri = "/wltp/package";
				string versionURI = (v5Version != null) ? "?version=" + v5Version : "";
				string url = wltpUri + versionURI;

				string fullFileName = Path.Combine(dirPath, fileName);
				return await DownloadFile(url, fullFileName, token);
			}
			catch (Exception e)
			{
                _Log.Error(_failedToDownloadComponent, e);
                return false;
            }
        }

        /// <summary>
        /// The destination is emptied before extraction, so the extracted files do not collide with
        /// leftovers. The source zip is deleted only after extraction succeeds; if any step throws,
        /// the method returns false and the zip stays in place.
        /// </summary>
        public bool InstallComponent(string sourcePath, string destPath)
        {
            try
            {
                CheckAndPrepareDestFolder(destPath);
                ZipFile.ExtractToDirectory(sourcePath, destPath);
                File.Delete(sourcePath);
                return true;
            }
            catch (Exception e)
            {
                _Log.Error(_failedToInstallComponent, e);
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when the provider has no licence.
        /// </summary>
        public int LicenceNo => _licenceProvider.GetLicenceNumberAndCode()?.LicenceNo ?? 0;

        /// <summary>
        /// Creates the folder if it is missing. Otherwise it deletes every file in it and then
        /// every subfolder recursively, leaving an empty folder.
        /// </summary>
        private static void CheckAndPrepareDestFolder(string destPath)
        {
            var dir = new DirectoryInfo(destPath);
            if (!dir.Exists)
            {
                Directory.CreateDirectory(destPath);
            }
            else
            {
                if (dir.GetFileSystemInfos().Length > 0)
                {
                    foreach (var f in dir.GetFiles())
                    {
                        f.Delete();
                    }

                    foreach (var d in dir.GetDirectories())
                    {
                        d.Delete(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for status 200 with a non-empty saved file. Every other status,
        /// including other 2xx codes, is logged and returns false.
        /// </summary>
        private async Task<bool> DownloadFile(string url, string fullFileName, CancellationToken token)
        {
	        try
	        {
				HttpClient httpClient = new HttpClient();
				string requestUrl = _serviceEndpoint + url;
				SetAuthorization(httpClient);

				using (var response = await httpClient.GetAsync(requestUrl, token).ConfigureAwait(false))
				{
					if (response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						using (Stream responseStream = await response.Content.ReadAsStreamAsync())
						{
							// FileMode.Create overwrites any existing file at the same path.
							using (var fileStream = new FileStream(fullFileName, FileMode.Create, FileAccess.Write))
							{
								// The whole body is copied through one buffer sized to the stream
								// length.
								var buffer = new byte[responseStream.Length];
								responseStream.Read(buffer, 0, (int)responseStream.Length);
								fileStream.Write(buffer, 0, buffer.Length);
								responseStream.Close();
							}

							// This check runs after the file stream is disposed, so the length it
							// reads includes everything that was written.
							if (!File.Exists(fullFileName) || new FileInfo(fullFileName).Length <= 0)
							{
								_Log.ErrorFormat("Unable to save the file {0} on to the system or file corrupted", fullFileName);
								return false;
							}
						}
					}
					else
					{
						_Log.ErrorFormat("Error getting the {0} Component. StatusCode - {1}", url, response.StatusCode);
						return false;
					}
				}
			}
			catch (Exception e)
			{
                _Log.Error(_failedToDownloadComponent, e);
                return false;
            }
			return true;
        }

	    /// <summary>
	    /// Deserializes the body with DataContractSerializer and default reader quotas. It returns
	    /// default(T) for a non-success status, after logging the body, and also when an exception
	    /// is thrown.
	    /// </summary>
	    private async Task<T> GetFromXMLResponse<T>(string url, string failMsg)
	    {
		    try
		    {
			    HttpClient httpClient = new HttpClient();
			    string requestUrl = _serviceEndpoint + url;

			    SetAuthorization(httpClient);

			    var response = await httpClient.GetAsync(requestUrl);
			    _connectedToDocService = true;
			    if (response.IsSuccessStatusCode)
			    {
				    string result = await response.Content.ReadAsStringAsync();
					var serializer = new DataContractSerializer(typeof(T));
				    var dictReader = XmlDictionaryReader.CreateTextReader(Encoding.UTF8.GetBytes(result), new XmlDictionaryReaderQuotas());
					// The true argument tells ReadObject to check that the root element name
					// matches the contract for T.
					return (T) serializer.ReadObject(dictReader, true);
				}
				await ProcessError(response, failMsg);
			}
			catch (Exception e)
			{
                _Log.Error(failMsg, e);
                _connectedToDocService = false;
            }
		    return default(T);
	    }

	    /// <summary>
	    /// Deserializes the body with Newtonsoft.Json. A non-success status is logged through
	    /// ProcessError, and both that case and any exception give default(T).
	    /// </summary>
	    private async Task<T> GetFromJSONResponse<T>(string url, string failMsg)
	    {
		    try
		    {
			    HttpClient httpClient = new HttpClient();
			    string requestUrl = _serviceEndpoint + url;

			    SetAuthorization(httpClient);

			    var response = await httpClient.GetAsync(requestUrl);
			    _connectedToDocService = true;
			    if (response.IsSuccessStatusCode)
			    {
				    string result = await response.Content.ReadAsStringAsync();
				    return JsonConvert.DeserializeObject<T>(result);
			    }
			    await ProcessError(response, failMsg);
		    }
		    catch (Exception e)
		    {
			    _Log.Error(failMsg, e);
		    }
		    return default(T);
	    }
    }
}
