/*
 * Fetches a token from a document service by HTTP GET, sending the licence number and code as
 * Basic credentials and deserializing the JSON reply. GetADAccessToken goes through
 * GetFromJSONResponse, which creates a client per call and, on a failing status, passes the
 * response to ProcessError for logging; each failure ends in the result type's default value
 * rather than an exception.
 */
using EVVOTIA.V5.Shared.Model;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Reflection;
using log4net;
using System.Text;

namespace EVVOTIA.V5.V5Monitor.Shared.Proxy
{
    public class DocServiceProxy
    {
        #region ctor
        public DocServiceProxy(string baseUrl, UserLicence licence)
        {
            _baseUrl = baseUrl;
            _licence = licence;
        }
        #endregion

        #region public
        public async Task<Token> GetADAccessToken()
        {
            return await GetFromJSONResponse<Token>("/ADAccess/Token", _failedToGetNotificationToken);
        }
        #endregion


        #region property
        /// <summary>
        /// Becomes true once any HTTP response arrives, even one with an error status, and nothing
        /// here sets it back to false; a request that throws before a response leaves it unchanged.
        /// </summary>
        public bool ConnectedToDocService
        {
            get { return _connectedToDocService; }
        }
        #endregion

        #region private
        private bool SetAuthorization(HttpClient client)
        {
            // Without a positive licence number and a non-null code, no header is set and the
            // request goes out unauthenticated; e.g. licence 42 with code "abc" sends the Base64
            // of "42:abc".
            if (client != null && _licence != null && _licence.LicenceNo > 0 && _licence.LicenceCode != null)
            {
                var authToken = Encoding.ASCII.GetBytes(_licence.LicenceNo + ":" + _licence.LicenceCode);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authToken));
                return true;
            }
            return false;
        }

        private async Task<T> GetFromJSONResponse<T>(string url, string failMsg)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // Plain concatenation, so the base URL and the path must meet with exactly one
                    // slash.
                    var requestUrl = _baseUrl + url;
                    SetAuthorization(client);
                    using (var request = await client.GetAsync(requestUrl))
                    {
                        _connectedToDocService = true;
                        if (request.IsSuccessStatusCode)
                        {
                            var jsonstring = await request.Content.ReadAsStringAsync();
                            var token = JsonConvert.DeserializeObject<T>(jsonstring);
                            return token;
                        }
                        await ProcessError(request, failMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches network failures, malformed JSON and failures while reading an error
                // body.
                _Log.Error(failMsg, ex);
            }

            return default(T);
        }

        private async Task ProcessError(HttpResponseMessage message, string errorMessage)
        {
            var response = await message.Content.ReadAsStringAsync();

            var error = response;

            // Line breaks in the body become spaces and the text is HTML-encoded, so each failure
            // logs as a single line.
            _Log.ErrorFormat("{0}. StatusCode={1}. {2}", errorMessage, message.StatusCode, HttpUtility.HtmlEncode(error.Replace('\n', ' ').Replace('\r', ' ')));
        }
        #endregion

        private static readonly string _failedToGetNotificationToken = "Failed to get Notification token";
        private static readonly ILog _Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string _baseUrl;
        private readonly UserLicence _licence;
        private bool _connectedToDocService = false;
    }
}
