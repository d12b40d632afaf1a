namespace EVVOTIA.V5.V5Monitor.Shared.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using log4net;
    using EVVOTIA.V5.Shared.Configuration;
    using EVVOTIA.V5.Shared.Model;
    using EVVOTIA.V5.Shared.Model.Proxy;
    using EVVOTIA.V5.Shared.Settings;

    /// <summary>
    /// The proxy settings of the V5 client, which each user keeps in the [Proxy] section of the
    /// user.ini of their profile: ProxyType, ProxyHost, ProxyPort, ProxyAuthenticationScheme, and
    /// ProxyUserName and ProxyPassword encrypted with machine scope (as the user configuration's
    /// proxy section keeps them). A profile without a ProxyHost has no proxy settings.
    /// </summary>
    public class V5NetworkProxySettings
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ProxySection = "Proxy";

        /// <summary>
        /// The settings of every user whose profile lies beside the public profile (%PUBLIC%);
        /// without one, those of the current user.
        /// </summary>
        public IEnumerable<IUserProxyDTO> GetProxyConfigurations()
        {
            var configurations = new List<IUserProxyDTO>();
            try
            {
                string publicProfile = Environment.GetEnvironmentVariable("PUBLIC");
                var userNames = string.IsNullOrEmpty(publicProfile) || !Directory.Exists(publicProfile)
                    ? new[] { Environment.UserName }
                    : Directory.GetDirectories(Path.GetDirectoryName(publicProfile)).Select(Path.GetFileName).ToArray();
                foreach (var userName in userNames.Where(UserProfileManager.UserProfileExists))
                {
                    var configuration = Read(UserProfileManager.GetUserProfilePath(userName));
                    if (configuration != null)
                    {
                        configurations.Add(configuration);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get V5 proxy configurations", e);
            }

            return configurations;
        }

        /// <summary>
        /// The current user's settings; null when there are none.
        /// </summary>
        public IUserProxyDTO GetCurrentUserProxyConfiguration()
        {
            try
            {
                return Read(UserProfileManager.GetUserProfilePath());
            }
            catch (Exception e)
            {
                Log.Error("Failed to get V5 proxy configuration", e);
            }

            return null;
        }

        private static IUserProxyDTO Read(string profilePath)
        {
            IJATOSettingsProvider settings = new EVVOTIASettingsProvider(null, profilePath);
            var host = settings.Query<string>(SourceSettings.User, ProxySection, "ProxyHost");
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            ProxyType type;
            AuthenticationScheme scheme;
            return new UserProxyDTO
            {
                ProxyConfigurationPath = profilePath,
                ProxyType = Enum.TryParse(settings.Query<string>(SourceSettings.User, ProxySection, "ProxyType"), true, out type) ? type : ProxyType.CustomSetting,
                ProxyHost = host,
                ProxyPort = settings.Query(SourceSettings.User, ProxySection, "ProxyPort", 0),
                ProxyAuthenticationScheme = Enum.TryParse(settings.Query<string>(SourceSettings.User, ProxySection, "ProxyAuthenticationScheme"), true, out scheme) ? scheme : AuthenticationScheme.Basic,
                ProxyUserName = settings.Query(SourceSettings.User, ProxySection, "ProxyUserName", string.Empty).Decrypt(Encryption.DataProtectionScope.Machine),
                ProxyPassword = settings.Query(SourceSettings.User, ProxySection, "ProxyPassword", string.Empty).Decrypt(Encryption.DataProtectionScope.Machine)
            };
        }
    }
}
