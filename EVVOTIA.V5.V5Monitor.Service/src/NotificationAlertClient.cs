/*
 * Sends alert notifications as JSON POST requests to a notification API after getting an access
 * token through an AccessClient that each instance creates for itself. SendAlerts tries each
 * alert's licence number in turn until one token request succeeds, then posts the whole serialized
 * collection to the group endpoint. SendAlert gets a token for one licence and posts JSON supplied
 * by the caller to the single-notification endpoint. Both go through SendRequest, which adds the
 * subscription-key and token headers from the AccessClient. Failures are logged and returned as
 * false rather than thrown.
 */
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.V5Monitor.Service
{
    public class NotificationAlertClient
    {
        /// <summary>
        /// Its Token, set by GetADAccess, supplies the Authorization header in SetAuthorization, so
        /// a token request must succeed before any SendRequest call.
        /// </summary>
        private AccessClient _accessClient;
        private string _baseUrl = ""; //URL to send the batch notification request
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _response;

        public NotificationAlertClient(string licUrl, string baseUrl)
        {
            _accessClient = new AccessClient(licUrl);
            _baseUrl = baseUrl;
        }

        public string Response => _response;

        /// <summary>
        /// Method that sends Notification Batch alerts
        /// </summary>
        /// <param name="alerts"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> SendAlerts(IReadOnlyCollection<AlertNotification> alerts, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {    
                // Get Licence Numbers
                IEnumerable<int> licenceNo = alerts.Select(a => a.LicenceNumber);

                // Perform AD account Request for Notification API
                foreach (var licence in licenceNo)
                {
                    // GetADAccess first returns a cached token while it is still within its
                    // expiry, so a repeated licence number usually causes no extra HTTP request;
                    // the first success ends the loop.
                    bool request = await _accessClient.GetADAccess(licence, cancellationToken);
                    if (request)
                    {
                        break;
                    }
                }

                // A failed GetADAccess call leaves Token null, so this catches the case where no
                // licence number obtained a token.
                if (_accessClient.Token == null)
                {
                    Log.Error("Unable to Request access to UserStats or Notification API");
                    return false;
                }

                // AD account Request successful, Send Notification Batch Request
                string url = string.Format("{0}/group/notifications", _baseUrl);
                // The whole collection goes in one request under the token of whichever licence
                // succeeded, not one request per licence.
                string json = JsonConvert.SerializeObject(alerts);
                return await SendRequest(url, json, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Error("Request to Send Batch Notifications API failed.", ex);
            }

            return false;
        }

        /// <summary>
        /// Method that sends Notification Alert to API
        /// </summary>
        /// <param name="licenceNr"></param>
        /// <param name="json"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> SendAlert(int licenceNr, string json, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Perform AD account Request for Notification Alert API
                var request = await _accessClient.GetADAccess(licenceNr, cancellationToken);
                // A false result means no token was obtained, so there is nothing to build the
                // Authorization header from.
                if (!request)
                {
                    Log.Error("Unable to Request access to UserStats API");
                    return false;
                }

                // AD account Request successful, Send Notification Alert Request
                string url = string.Format("{0}/notifications", _baseUrl);
                return await SendRequest(url, json, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Error("Request to Notification API failed.", ex);
            }

            return false;
        }

        /// <summary>
        /// Method that sets authorization header for API
        /// </summary>
        /// <param name="client"></param>
        private void SetAuthorization(HttpClient client)
        {
            // Subscription key
            client.DefaultRequestHeaders.Add("Subscription-Key", _accessClient.SubscriptionKey);

            // Bearer token access
            if (_accessClient != null)
                client.DefaultRequestHeaders.Add("Authorization", _accessClient.Token.TokenType + ' ' + _accessClient.Token.AccessToken);
        }

        /// <summary>
        /// Method that sends request to API
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> SendRequest(string url, string json, CancellationToken cancellationToken)
        {
            // A new HttpClient for each request means the headers added by SetAuthorization belong
            // to this request only and don't build up across calls.
            using (HttpClient client = new HttpClient())
            {
                // Reads Token.TokenType and Token.AccessToken, so Token must be non-null; both
                // callers reach this point only after a successful token request.
                SetAuthorization(client);

                Log.DebugFormat("Sending Notification Alert Request: {0}", json);

                // The JSON is sent as UTF-8 bytes with the content type set explicitly to
                // application/json.
                byte[] body = Encoding.UTF8.GetBytes(json);
                var content = new ByteArrayContent(body);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                using (var response = await client.PostAsync(new Uri(url), content, cancellationToken))
                {
                    // Only 200 counts as success; any other status, including other 2xx codes such
                    // as 201 or 204, is logged and gives false.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        Log.InfoFormat("Request to Notification API succeeded.");
                        return true;
                    }
                    else
                        Log.ErrorFormat("Request to Notification API failed. StatusCode={0}", response.StatusCode);
                }
            }

            return false;
        }
    }
}
