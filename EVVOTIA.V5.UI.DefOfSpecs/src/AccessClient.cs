/*
 * Gets an access token for a licence number from the licence URL and reuses a cached one while it
 * is still within its lifetime. GetADAccess first asks GetCachedToken, which reads a per-licence
 * dictionary shared by every instance in the process. On a miss or a forced refresh it builds
 * Basic credentials from the licence number and a code from GenerateLicenceCode, then sends a GET.
 * A 200 reply is deserialised into Token and cached with the current UTC time. Any other status,
 * or an exception, is logged and returns false.
 */
using EVVOTIA.V5.Shared.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace EVVOTIA.V5.UI.DefOfSpecs
{
    public class AccessClient
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every AccessClient sees one cache; it maps a licence number to the time the
        /// token was stored and the token.
        /// </summary>
        private static readonly Dictionary<int, Tuple<DateTime, IToken>> _cacheToken = new Dictionary<int, Tuple<DateTime, IToken>>(); //licenceNr, Token

        private string _licUrl = "";
        public int MaxRetries { get; set; }
        public int RetryInterval { get; set; }
        public string SubscriptionKey { get; set; }
        public IToken Token { get; private set; }

        public AccessClient(string licUrl)
        {
            _licUrl = licUrl;
            // This sets the protocol for the whole process, so each new AccessClient switches all
            // later connections to TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
        }

        public async Task<bool> GetADAccess(int licenceNr,CancellationToken cancellationToken = new CancellationToken(), bool forceRefresh = false)
        {
            if (!forceRefresh)
            {
                // Token is assigned even on a miss, so a previous token is cleared to null before
                // the request goes out.
                Token = GetCachedToken(licenceNr);
                if (Token != null)
                    return true;
            }

            using (var client = new HttpClient())
            {
                var LicCode = GenerateLicenceCode(licenceNr);
         
                // The credentials are the licence number and code joined by a colon; for licence
                // 42 that is "42:" followed by a code ending in "000042".
                var plainTextBytes = System.Text.Encoding.ASCII.GetBytes(licenceNr.ToString() +":"+ LicCode);
                
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(plainTextBytes));
                var httpQuery = new Uri(_licUrl);
        
                try
                {
                    var response = await client.GetAsync(httpQuery, cancellationToken);
                    if (response != null)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            Token = JsonConvert.DeserializeObject<Token>(result);
                            // The issue time is taken after the reply arrives. A forced refresh
                            // overwrites the existing entry.
                            _cacheToken[licenceNr] = new Tuple<DateTime, IToken>(DateTime.UtcNow, Token);
                            Log.Info("Active directory token successfully retrieved.");
                            return true;
                        }
                        else
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            // Line breaks are replaced and the body is HTML-encoded, so the server
                            // reply stays on one log line.
                            Log.ErrorFormat("Parsing error response message. StatusCode={0} Result: {1}", response.StatusCode, HttpUtility.HtmlEncode(result.Replace('\n', ' ').Replace('\r', ' ')));
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("Request to GetADAccess failed.", ex);
                }
            }

            // Reached on a non-200 reply or an exception; Token then keeps whatever the cache
            // lookup set.
            return false;
        }

        private string GenerateLicenceCode(int licenceNo)
        {
            try
            {
                // The code is 3, 20 and 9 uppercase hex characters from three separate GUIDs,
                // followed by the licence number padded to six digits, which gives 38 characters.
                string code = $"{Guid.NewGuid().ToString().Replace("-", "").Substring(0,3).ToUpper()}" +
                              $"{Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20).ToUpper()}" +
                              $"{Guid.NewGuid().ToString().Replace("-", "").Substring(0, 9).ToUpper()}" +
                              $"{licenceNo:D6}";
                return code;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to generate licence code", ex);
            }
            // On failure the code is empty, and the request still goes out with only the number
            // and the colon.
            return string.Empty;
        }

        private IToken GetCachedToken(int licenceNo)
        {
            if (_cacheToken.ContainsKey(licenceNo))
            {
                var tokenDetail = _cacheToken[licenceNo];
                // A token stored at 10:00:00 with ExpiresIn 3600 is reused until just before
                // 11:00:00.
                if ((tokenDetail != null) && (tokenDetail.Item1 != null) && (tokenDetail.Item1.AddSeconds(tokenDetail.Item2.ExpiresIn) > DateTime.UtcNow))
                {
                    return _cacheToken[licenceNo].Item2;
                }

                // Expired entries are removed here, so the next call for this licence requests a
                // new token.
                _cacheToken.Remove(licenceNo);
            }

            return null;
        }

    }
}
