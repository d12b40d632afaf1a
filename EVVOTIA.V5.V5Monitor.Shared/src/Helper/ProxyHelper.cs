/*
 * Sets default proxy credentials and probes a URL to detect whether the proxy demands
 * authentication. IsProxyCredentialsRequired sends a HEAD request through GetResponseNoException,
 * so HTTP error statuses such as 407 come back as a response rather than an exception. Failures
 * that produce no response reach its catch block and yield false. Logged URLs have line breaks
 * replaced with spaces and are HTML-encoded.
 */
using EVVOTIA.V5.Shared.Model.Proxy;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using System;
using System.Net;
using System.Reflection;
using System.Web;

namespace EVVOTIA.V5.V5Monitor.Shared.Helper
{
    public class ProxyHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Apply proxy security settings if needed
        /// </summary>
        public static void ApplyProxySettings(IUserProxyDTO proxyConfiguration)
        {
            // A null configuration or an empty user name leaves the default proxy's credentials
            // unchanged.
            if (proxyConfiguration != null && !String.IsNullOrEmpty(proxyConfiguration.ProxyUserName))
            {
                WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(proxyConfiguration.ProxyUserName, proxyConfiguration.ProxyPassword);
            }
        }

        public static bool IsProxyCredentialsRequired(string url)
        {
            try
            {
                Log.InfoFormat("Validating proxy settings {0}...", HttpUtility.HtmlEncode(url.Replace('\n', ' ').Replace('\r', ' ')));
                // For a non-HTTP URL the cast yields null, so the next line throws and the catch
                // returns false.
                var req = WebRequest.Create(url) as HttpWebRequest;
                req.Method = "HEAD";
                var respone = GetResponseNoException(req);
                respone.Close();
                Log.InfoFormat("Get response url {0}: {1} ", HttpUtility.HtmlEncode(url.Replace('\n', ' ').Replace('\r', ' ')), respone.StatusCode);
                // Only status 407 yields true; every other status, success included, yields false.
                return respone.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to open url " + HttpUtility.HtmlEncode(url.Replace('\n', ' ').Replace('\r', ' ')), ex);
            }
            return false;

        }

        private static HttpWebResponse GetResponseNoException(HttpWebRequest req)
        {
            try
            {
                return (HttpWebResponse)req.GetResponse();
            }
            catch (WebException we)
            {
                // Protocol errors carry a response, but errors such as DNS failures or timeouts do
                // not, so those are rethrown.
                HttpWebResponse resp = we.Response as HttpWebResponse;
                if (resp == null)
                {
                    throw;

                }
                return resp;
            }
        }



    }
}
