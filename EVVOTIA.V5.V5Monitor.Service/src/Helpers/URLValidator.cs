using System;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Checks the addresses of the remote servers, which come from the configuration, before the
    /// service connects to them.
    /// </summary>
    public static class URLValidator
    {
        /// <summary>
        /// Whether the text is an absolute http or https address.
        /// </summary>
        public static bool ValidateURL(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Whether the address names a host: a DNS name or an IP address.
        /// </summary>
        public static bool ValidateHost(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && Uri.CheckHostName(uri.Host) != UriHostNameType.Unknown;
        }
    }
}
