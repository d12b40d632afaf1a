/*
 * Sends a usage-statistics JSON body to a single configured endpoint once AccessClient has
 * obtained a token for the licence. Each SendStatistics call builds a new ResilientHttpClient and
 * sets retry limits on it and on the shared AccessClient: zero when tryOnce is set, otherwise the
 * values in app settings. It then requests access, adds the subscription key and token headers,
 * and posts. The call returns true only for HTTP 200. SubscriptionKey is sent exactly as set, so
 * an unset key goes out as an empty value.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EVVOTIA.V5.V5Monitor.HttpClientHelper;
using log4net;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class UserStatsClient : IUserStatsClient
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set true when access is granted even if the post later fails, and false when access is
        /// refused.
        /// </summary>
        private bool _connectedToDocService;
        private AccessClient _accessClient;
        private string _response;
        private string _baseUrl = "";
        private string _subscriptionKey = "";

        public UserStatsClient(string licUrl, string baseUrl)
        {
            _baseUrl = baseUrl;
            _accessClient = new AccessClient(licUrl);
        }

        public string SubscriptionKey
        {
            get { return _subscriptionKey; }
            set { _subscriptionKey = value; }
        }

        public string Response
        {
            get { return _response; }
        }

        public bool ConnectedToDocService
        {
            get { return _connectedToDocService; }
        }

        /// <summary>
        /// The headers go on a client created for this send, so they don't accumulate across calls;
        /// with a token, Authorization reads "TokenType AccessToken", e.g. "Bearer abc"; without
        /// one it is left out.
        /// </summary>
        private void SetAuthorization(HttpClient client)
        {
            client.DefaultRequestHeaders.Add("Subscription-Key", _subscriptionKey);
            if (_accessClient.Token != null)
            {
                client.DefaultRequestHeaders.Add("Authorization", $"{_accessClient.Token.TokenType} {_accessClient.Token.AccessToken}");
            }
        }

        public async Task<bool> SendStatistics(int licenceNo, string json, bool tryOnce = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var resilientHttpClient = new ResilientHttpClient(new HttpClient());

            // The AccessClient instance is shared, so the zero retry limit set here stays for
            // later calls unless LoadSettings replaces it with a configured value.
            if (tryOnce)
            {
                resilientHttpClient.MaxRetries = 0;
                _accessClient.MaxRetries = 0;
            }
            else
            {
                LoadSettings(resilientHttpClient);
            }

            var accessRequested = await _accessClient.GetADAccess(licenceNo, cancellationToken, false);
            if (!accessRequested)
            {
                Log.Error("Unable to Request access to UserStats API");
                _connectedToDocService = false;                
                return false;
            }

            try
            {
                Log.Info("Request to access UserStats API succeeded.");
                _connectedToDocService = true;
                SetAuthorization(resilientHttpClient.HttpClient);

                // An empty or malformed base URL throws here and ends in the catch below,
                // returning false.
                Uri apiEndpoint = new Uri(_baseUrl);

                Log.Info("Sending UserStats request.");
                Log.DebugFormat("UserStats Request json : {0}", json);

                var response = await resilientHttpClient.PostAsync(apiEndpoint, json, cancellationToken);
                // Only 200 counts as success; other 2xx codes such as 201 or 204 return false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Log.InfoFormat("Request to UserStats API successfull.");
                    return true;
                }
                else
                {
                    Log.ErrorFormat("Request to UserStats API failed. StatusCode={0}", response.StatusCode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Request to UserStats API failed.", ex);
            }

            return false;
        }

        /// <summary>
        /// Each setting is optional, and a missing or non-numeric value leaves the current one
        /// unchanged. The interval is in seconds: "5" becomes TimeSpan 5 s for the HTTP client and
        /// the plain integer 5 for AccessClient.
        /// </summary>
        private void LoadSettings(ResilientHttpClient statsClient)
        {
            int maxRetry;
            if (int.TryParse(ConfigurationManager.AppSettings["statsAPIMaxRetries"], out maxRetry))
            {
                statsClient.MaxRetries = maxRetry;
                _accessClient.MaxRetries = maxRetry;
            }
            int retryInterval;
            if (int.TryParse(ConfigurationManager.AppSettings["statsAPIRetryInterval"], out retryInterval))
            {
                statsClient.RetryInterval = TimeSpan.FromSeconds(retryInterval);
                _accessClient.RetryInterval = retryInterval;
            }
        }

        private async Task ProcessError(HttpResponseMessage message)
        {
            var responseString = await message.Content.ReadAsStringAsync();

            try
            {
                Log.InfoFormat("Parsing error response message. StatusCode={0} Result: {1}", message.StatusCode, responseString);
            }
            catch(Exception ex)
            {
                Log.Error("Failed to parse response message",ex);
            }
        }
    }
}
