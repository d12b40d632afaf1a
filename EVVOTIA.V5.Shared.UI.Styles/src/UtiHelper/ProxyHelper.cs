using System;
using System.Net;
using EVVOTIA.V5.Shared.Model.Proxy;
using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Shared.UI.Styles.UtiHelper
{
    /// <summary>
    /// Checks the addresses the programs open or connect to, and gives the connections the user's
    /// proxy (user.ini [Proxy]).
    /// </summary>
    public static class ProxyHelper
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
        /// Whether the text is an absolute http or https address; if so and applyProxy is set, the
        /// user's proxy settings, which may have changed, become the default proxy of the
        /// connections (none, the system's, or the host and port given).
        /// </summary>
        public static bool ValidateUrl(string url, bool applyProxy)
        {
            if (!ValidateURL(url))
            {
                return false;
            }

            if (applyProxy)
            {
                IJATOSettingsProvider settings = UISettings.SettingsProvider;
                ProxyType proxyType;
                if (!Enum.TryParse(settings.Query<string>(SourceSettings.User, "Proxy", "ProxyType"), true, out proxyType))
                {
                    proxyType = ProxyType.IESetting;
                }
                switch (proxyType)
                {
                    case ProxyType.NoProxy:
                        WebRequest.DefaultWebProxy = null;
                        break;
                    case ProxyType.CustomSetting:
                        WebRequest.DefaultWebProxy = new WebProxy(settings.Query<string>(SourceSettings.User, "Proxy", "ProxyHost"),
                            settings.Query(SourceSettings.User, "Proxy", "ProxyPort", 8080));
                        break;
                    default:
                        WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                        break;
                }
            }
            return true;
        }
    }
}
