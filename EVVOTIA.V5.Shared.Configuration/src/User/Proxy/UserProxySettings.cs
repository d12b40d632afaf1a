/*
 * Reads and writes the user's proxy settings through one settings provider. Refresh fills the
 * properties from the provider's values, callers change the properties, and Save writes them all
 * back. Loading in the constructor is optional, so an instance made with load false holds defaults
 * until Refresh is called. A read-only instance never writes.
 */
using System;
using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Model.Proxy;

namespace EVVOTIA.V5.Shared.Settings.Proxy
{
    /// <summary>
    /// The V5 client's proxy settings in the [Proxy] section of a user's settings (user.ini):
    /// ProxyType, ProxyHost, ProxyPort, ProxyAuthenticationScheme, and ProxyUserName and
    /// ProxyPassword encrypted with machine scope (Base64 of the protected UTF-16 text), as the
    /// V5 Monitor reads them (007's Encryption).
    /// </summary>
    public class UserProxySettings : IUserProxyConfiguration
    {
        private const string ProxySection = "Proxy";

        private readonly IJATOSettingsProvider _settingsProvider;
        private readonly bool _readOnly;

        /// <param name="settingsProvider">The settings holding the user's user.ini.</param>
        /// <param name="load">Reads the settings now.</param>
        /// <param name="readOnly">Save writes nothing.</param>
        public UserProxySettings(IJATOSettingsProvider settingsProvider, bool load, bool readOnly)
        {
            _settingsProvider = settingsProvider;
            _readOnly = readOnly;
            ProxyConfigurationPath = settingsProvider.UserPath;
            // With load false, the enums keep their default values, the port is 0 and the strings
            // are null until Refresh runs.
            if (load)
            {
                Refresh();
            }
        }

        public string ProxyConfigurationPath { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyHost { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        public AuthenticationScheme ProxyAuthenticationScheme { get; set; }

        public void Save()
        {
            // A read-only instance leaves the stored values as they are, whatever its properties
            // were set to.
            if (_readOnly)
            {
                return;
            }
            _settingsProvider.Set(SourceSettings.User, ProxySection, "ProxyType", ProxyType.ToString());
            _settingsProvider.Set(SourceSettings.User, ProxySection, "ProxyHost", ProxyHost);
            _settingsProvider.Set(SourceSettings.User, ProxySection, "ProxyPort", ProxyPort);
            _settingsProvider.Set(SourceSettings.User, ProxySection, "ProxyAuthenticationScheme", ProxyAuthenticationScheme.ToString());
            // Null is stored as an encrypted empty string, so Encrypt is never called on null.
            _settingsProvider.Set(SourceSettings.User, ProxySection, "ProxyUserName", (ProxyUserName ?? string.Empty).Encrypt());
            _settingsProvider.Set(SourceSettings.User, ProxySection, "ProxyPassword", (ProxyPassword ?? string.Empty).Encrypt());
        }

        public void Refresh()
        {
            ProxyType type;
            AuthenticationScheme scheme;
            // Parsing ignores case, so a value written by Save as the enum's name reads back
            // however it is cased. A missing or unparsable value gives the enum's default instead
            // of throwing.
            ProxyType = Enum.TryParse(_settingsProvider.Query<string>(SourceSettings.User, ProxySection, "ProxyType"), true, out type) ? type : default(ProxyType);
            ProxyHost = _settingsProvider.Query<string>(SourceSettings.User, ProxySection, "ProxyHost");
            // A missing port reads as 0.
            ProxyPort = _settingsProvider.Query(SourceSettings.User, ProxySection, "ProxyPort", 0);
            ProxyAuthenticationScheme = Enum.TryParse(_settingsProvider.Query<string>(SourceSettings.User, ProxySection, "ProxyAuthenticationScheme"), true, out scheme) ? scheme : default(AuthenticationScheme);
            // Missing entries default to an empty string before Decrypt is applied, so Decrypt is
            // never given null by this call.
            ProxyUserName = _settingsProvider.Query(SourceSettings.User, ProxySection, "ProxyUserName", string.Empty).Decrypt();
            ProxyPassword = _settingsProvider.Query(SourceSettings.User, ProxySection, "ProxyPassword", string.Empty).Decrypt();
        }
    }
}
