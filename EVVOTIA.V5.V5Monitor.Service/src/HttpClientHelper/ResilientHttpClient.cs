using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace EVVOTIA.V5.V5Monitor.HttpClientHelper
{
    /// <summary>
    /// Posts JSON through an HttpClient and tries again, up to MaxRetries more times with
    /// RetryInterval between tries, when the server cannot be reached or answers that it is busy
    /// or failing (408, 429, 5xx). Any other answer is returned as it is.
    /// </summary>
    public class ResilientHttpClient
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ResilientHttpClient(HttpClient httpClient)
        {
            HttpClient = httpClient;
            MaxRetries = 3;
            RetryInterval = TimeSpan.FromSeconds(5);
        }

        public int MaxRetries { get; set; }

        public TimeSpan RetryInterval { get; set; }

        public HttpClient HttpClient { get; private set; }

        /// <summary>
        /// The last answer; throws the last failure when no try got an answer.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(Uri uri, string json, CancellationToken cancellationToken)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    var response = await HttpClient.PostAsync(uri, new StringContent(json, Encoding.UTF8, "application/json"), cancellationToken).ConfigureAwait(false);
                    if (attempt >= MaxRetries || !IsTransient(response.StatusCode))
                    {
                        return response;
                    }
                    Log.WarnFormat("POST {0} answered {1}; trying again", uri, response.StatusCode);
                }
                catch (HttpRequestException ex) when (attempt < MaxRetries)
                {
                    Log.Warn(string.Format("POST {0} failed; trying again", uri), ex);
                }
                await Task.Delay(RetryInterval, cancellationToken).ConfigureAwait(false);
            }
        }

        private static bool IsTransient(HttpStatusCode status)
        {
            return status == HttpStatusCode.RequestTimeout || (int)status == 429 || (int)status >= 500;
        }
    }
}
