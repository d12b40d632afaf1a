using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using EVVOTIA.V5.Shared.Model;
using log4net;
using Newtonsoft.Json;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// API client that retrieves the AD access token.
    /// </summary>
    public class AccessClient
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); //Logger

        /// <summary>
        /// Some caching for token so we don't have to keep requesting it as frequently from API
        /// uses a static dictionary, as we can have multiple instances of the AccessClient in v5monitor.service, but only want one token
        /// </summary>
        private static readonly Dictionary<int, Tuple<DateTime, IToken>> _cacheToken = new Dictionary<int, Tuple<DateTime, IToken>>();

        /// <summary>
        /// Gets or sets the maximum retries.
        /// </summary>
        /// <value>
        /// The maximum retries.
        /// </value>
        public int MaxRetries { get; set; }

        /// <summary>
        /// Gets or sets the retry interval.
        /// </summary>
        /// <value>
        /// The retry interval.
        /// </value>
        public int RetryInterval { get; set; }

        /// <summary>
        /// AD authentication token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public IToken Token { get; private set; }

        /// <summary>
        /// The URL to retrieve the AD access token.
        /// </summary>
        private string _licUrl = ""; //URL to retrieve AD access token

        /// <summary>
        /// Subscription key.
        /// </summary>
        /// <value>
        /// The subscription key.
        /// </value>
        public string SubscriptionKey { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessClient" /> class.
        /// </summary>
        /// <param name="licUrl">The license URL.</param>
        public AccessClient(string licUrl)
        {
            _licUrl = licUrl;
            // This sets the protocol for the whole process, so every AccessClient created switches
            // all later connections to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Gets the AD access token.
        /// </summary>
        /// <param name="licenceNr">The licence nr.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="forceRefresh">if set to <c>true</c> [force refresh].</param>
        /// <returns></returns>
        public async Task<bool> GetADAccess(int licenceNr, CancellationToken cancellationToken = default(CancellationToken), bool forceRefresh = false)
        {
            try
            {
                // With forceRefresh the cache is skipped and the entry is overwritten on success.
                if (!forceRefresh)
                {
                    //Check if the token has already been cached
                    Token = GetCachedToken(licenceNr);
                    if (Token != null)
                        return true;
                }

                var client = new HttpClient();

                //Generate a licence code using a GUID
                var licenceCode = GenerateLicenceCode(licenceNr);
                // Basic credentials are the licence number and generated code joined by a colon,
                // then Base64 encoded.
                var val = System.Text.Encoding.ASCII.GetBytes(licenceNr + ":" + licenceCode);

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(val));

                var uri = new Uri(_licUrl);
                var response = await client.GetAsync(uri, cancellationToken);
                if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    Token = JsonConvert.DeserializeObject<Token>(result);
                    // The issue time is taken after the response arrives, so the cached expiry
                    // runs slightly later than the server's own.
                    _cacheToken[licenceNr] = new Tuple<DateTime, IToken>(DateTime.UtcNow, Token);

                    Log.Info("Active directory token successfully retrieved.");

                    return true;
                }
                else
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // Line breaks are replaced and the body HTML-encoded so the server reply stays
                    // on one log line.
                    Log.ErrorFormat("Parsing error response message. StatusCode={0} Result: {1}", response.StatusCode, HttpUtility.HtmlEncode(result.Replace('\n', ' ').Replace('\r', ' ')));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Request to GetADAccess failed.", ex);
            }

            // Any failure returns false; Token then holds whatever the cache lookup set, which is
            // null when not refreshing.
            return false;
        }

        /// <summary>
        /// Generates the licence code using a GUID.
        /// </summary>
        /// <param name="licenceNo">The licence no.</param>
        /// <returns></returns>
        private string GenerateLicenceCode(int licenceNo)
        {
            try
            {
                // The code is 3, 20 and 9 uppercase hex characters from three separate GUIDs, then
                // the licence number padded to six digits; licence 42 ends in "000042", giving 38
                // characters.
                return $"{Guid.NewGuid().ToString().Replace("-", "").Substring(0, 3).ToUpper()}{Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20).ToUpper()}{Guid.NewGuid().ToString().Replace("-", "").Substring(0, 9).ToUpper()}{licenceNo:D6}";
            }
            catch (Exception ex)
            {
                Log.Error("Failed to generate licence code", ex);
            }

            // On failure the code is empty and the request still goes out with only the licence
            // number and colon.
            return string.Empty;
        }

        /// <summary>
        /// Gets the cached token.
        /// </summary>
        /// <param name="licenceNo">The licence no.</param>
        /// <returns></returns>
        private IToken GetCachedToken(int licenceNo)
        {
            if (_cacheToken.ContainsKey(licenceNo))
            {
                var token = _cacheToken[licenceNo];
                if (token != null)
                {
                    // A cached token is valid until its issue time plus ExpiresIn seconds; e.g.
                    // stored at 10:00:00 with ExpiresIn 3600, it is reused until just before
                    // 11:00:00.
                    if (token.Item1.AddSeconds(token.Item2.ExpiresIn) > DateTime.UtcNow)
                        return token.Item2;
                }

                // Expired or null entries are removed here, so the next call for this licence
                // requests a new token.
                _cacheToken.Remove(licenceNo);
            }

            return null;
        }
    }
}
