/*
 * Gets an access token from AccessClient for a licence number, then posts a SpecificationDetails
 * as JSON to the configured base URL. The response body is turned into a Uri. The token stays in
 * the AccessClient and is read back by SetAuthorization when the request's HttpClient is set up.
 */
using EVVOTIA.V5.UI.DefOfSpecs.Model;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public class DefOfSpecsClient : IDefOfSpecsClient
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private AccessClient _accessClient;
        private string _baseUrl = string.Empty;
        private string _licUrl = string.Empty;
        /// <summary>
        /// Raw body of the most recent POST, kept whatever the status code. It stays readable
        /// through Response even when no Uri is returned.
        /// </summary>
        private string _response;

        public DefOfSpecsClient(string licUrl,string baseUrl)
        {
            _baseUrl = baseUrl;
            _licUrl = licUrl;
            _accessClient = new AccessClient(_licUrl);
        }

        public string Response => _response;

        /// <summary>
        /// The header value is the token type, a space, then the access token. With no token the
        /// request is sent without an Authorization header.
        /// </summary>
        private void SetAuthorization(HttpClient client)
        {
            if (_accessClient.Token != null)
            { 
                client.DefaultRequestHeaders.Add("Authorization", _accessClient.Token.TokenType + " " + _accessClient.Token.AccessToken);
            }
        }

        public async Task<Uri> GetDefOfSpecsUrl(SpecificationDetails specificationDetails, CancellationToken cancellationToken = new CancellationToken())
        {
            string url = null;
            try
            {

                // UserName holds the licence number as text, so a non-numeric value throws here,
                // is caught, and null is returned.
                var isSuccess = await _accessClient.GetADAccess(int.Parse(specificationDetails.UserName), cancellationToken);

                if (!isSuccess)
                {
                    Log.Error("Unable to Request access to DefOfSpecs API");
                    Client.Send(61119, new object[] { _licUrl }, NotificationType.Error, NotificationSource.App, "", int.Parse(specificationDetails.UserName));
                    return null;
                }
                
                // A success result with no token only logs and notifies. The POST below still
                // runs, just without an Authorization header.
                if (_accessClient.Token == null)
                {
                    Log.Error("Unable to Request access to DefofSpecs API");
                    Client.Send(61119, new object[] { _licUrl }, NotificationType.Error, NotificationSource.App, "", int.Parse(specificationDetails.UserName));
                }
                else
                {
                    Log.Info("Request to access DefOfSpecs API succeeded.");
                }

                var specDetails = JsonConvert.SerializeObject(specificationDetails);
                HttpClient client = new HttpClient();
                SetAuthorization(client);
                Log.DebugFormat("Sending Generate DefofSpecs Url Request: {0}", specDetails);
                var bytes = Encoding.UTF8.GetBytes(specDetails);

                ByteArrayContent content = new ByteArrayContent(bytes);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
               
                var response = await client.PostAsync(new Uri(_baseUrl), content, cancellationToken);
                _response = await response.Content.ReadAsStringAsync();
                // Only a 200 status supplies the URL. Any other code leaves url null, so null is
                // returned even though the success message is still logged.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    url = _response;
                }

                Log.InfoFormat("Request to DefofSpecs API succeeded.");
            }
            catch (Exception ex)
            {
                Log.Error("Request to DefofSpecs API failed.", ex);
                return null;
            }

            // The body is used unchanged as the URL text. Text that is not an absolute URI makes
            // this constructor throw, and this line is outside the try.
            return url == null ? null : new Uri(url);
        }
        
    }
}
