/*
 * Stores the user's proxy choice in the user configuration and turns it into an IWebProxy.
 * GetConfig loads the named section and creates and registers an empty one when the file has none.
 * The user name and password are stored as Encryption.Encrypt output with machine scope and
 * decrypted on each read. GetProxy picks the system proxy or a custom host and port according to
 * ProxyType and attaches credentials. Save writes the whole user configuration, and Refresh
 * reloads it.
 */
using System;
using System.Configuration;
using System.Net;
using EVVOTIA.V5.Shared.Model.Proxy;

namespace EVVOTIA.V5.Shared.Configuration.User.Proxy
{

    public class UserProxyConfigurationSection : ConfigurationSection, IUserProxyConfiguration, IUserProxyDTO
    {
        private const string ProxyTypeProperty = "proxyType";
        private const string ProxyHostProperty = "proxyHost";
        private const string ProxyPortProperty = "proxyPort";
        private const string ProxyTimeOutProperty = "proxyTimeOut";
        private const string ProxyUserNameProperty = "proxyUserName";
        private const string ProxyPasswordProperty = "proxyPassword";
        private const string ProxyAuthenticationSchemeProperty = "proxyAuthenticationScheme";

        public static UserProxyConfigurationSection GetConfig()
        {
            return GetConfig("userProxyConfiguration");
        }

        public static UserProxyConfigurationSection GetConfig(string configSectionName)
        {
            var config = ConfigurationSystem.GetUserConfiguration();
            // The new section is added to config.Sections so a later Save writes it into the file.
            var section = (UserProxyConfigurationSection)config.GetSection(configSectionName);
            if (null == section)
            {
                section = new UserProxyConfigurationSection();
                config.Sections.Add(configSectionName, section);
            }
            return section;
        }

        /// <summary>
        /// With the default NoProxy, GetProxy returns null.
        /// </summary>
        [ConfigurationProperty(ProxyTypeProperty, IsRequired = false, DefaultValue = ProxyType.NoProxy)]
        public ProxyType ProxyType
        {
            get
            {
                return (ProxyType)this[ProxyTypeProperty];
            }
            set
            {
                this[ProxyTypeProperty] = value;
            }
        }

        [ConfigurationProperty(ProxyHostProperty, IsRequired = false)]
        public string ProxyHost
        {
            get
            {
                return (string)this[ProxyHostProperty];
            }
            set
            {
                this[ProxyHostProperty] = value;
            }
        }

        /// <summary>
        /// Without a default this reads 0, which GetProxy treats as no custom proxy.
        /// </summary>
        [ConfigurationProperty(ProxyPortProperty, IsRequired = false)]
        public int ProxyPort
        {
            get
            {
                return (int)this[ProxyPortProperty];
            }
            set
            {
                this[ProxyPortProperty] = value;
            }
        }

        /// <summary>
        /// Kept in configuration only; GetProxy does not apply it.
        /// </summary>
        [ConfigurationProperty(ProxyTimeOutProperty, IsRequired = false, DefaultValue = 30000)]
        public int ProxyTimeOut
        {
            get
            {
                return (int)this[ProxyTimeOutProperty];
            }
            set
            {
                this[ProxyTimeOutProperty] = value;
            }
        }

        [ConfigurationProperty(ProxyUserNameProperty, IsRequired = false)]
        public string ProxyUserName
        {
            get
            {
#pragma warning disable 612
                return Encryption.Decrypt((string)this[ProxyUserNameProperty], Encryption.DataProtectionScope.Machine);
#pragma warning restore 612
            }
            set
            {
#pragma warning disable 612
                this[ProxyUserNameProperty] = Encryption.Encrypt(value, Encryption.DataProtectionScope.Machine);
#pragma warning restore 612
            }
        }

        [ConfigurationProperty(ProxyPasswordProperty, IsRequired = false)]
        public string ProxyPassword
        {
            get
            {
#pragma warning disable 612
                return Encryption.Decrypt((string)this[ProxyPasswordProperty], Encryption.DataProtectionScope.Machine);
#pragma warning restore 612
            }
            set
            {

#pragma warning disable 612
                this[ProxyPasswordProperty] = Encryption.Encrypt(value, Encryption.DataProtectionScope.Machine);
#pragma warning restore 612
            }
        }

        [ConfigurationProperty(ProxyAuthenticationSchemeProperty, IsRequired = false, DefaultValue = AuthenticationScheme.Basic)]
        public AuthenticationScheme ProxyAuthenticationScheme
        {
            get
            {
                return (AuthenticationScheme)this[ProxyAuthenticationSchemeProperty];
            }
            set
            {
                this[ProxyAuthenticationSchemeProperty] = value;
            }
        }

        #region IUserProxyConfiguration Members

        /// <summary>
        /// Points at the user configuration file; setting it always throws.
        /// </summary>
        public string ProxyConfigurationPath
        {
            get
            {
                var config = ConfigurationSystem.GetUserConfiguration();
                return config.FilePath;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Save()
        {
            // Saves the whole user configuration that holds this section, even one a refresh has
            // since replaced.
            this.CurrentConfigurationOf().SaveWhole();
        }

        public void Refresh()
        {
            ConfigurationSystem.Refresh(true);
        }

        /// <summary>
        /// IESetting gives the system proxy. CustomSetting needs a non-empty host and a positive
        /// port, so host "proxy" with port 0 gives null. Credentials are attached only when a proxy
        /// was chosen and both the user name and the password are non-empty; they replace any
        /// credentials the system proxy had.
        /// </summary>
        public IWebProxy GetProxy()
        {
            IWebProxy proxy = null;
            if (ProxyType == ProxyType.IESetting)
            {
                proxy = WebRequest.GetSystemWebProxy();
            }
            if (ProxyType == ProxyType.CustomSetting && !string.IsNullOrEmpty(ProxyHost) && ProxyPort > 0)
            {
                proxy = new WebProxy(ProxyHost, ProxyPort);
            }

            if (proxy != null && !string.IsNullOrEmpty(ProxyUserName) && !string.IsNullOrEmpty(ProxyPassword))
            {
                proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
            }

            return proxy;
        }

        /// <summary>
        /// Ignores this section's settings and asks the system proxy for the given address; a null
        /// address gives null.
        /// </summary>
        public static Uri GetProxyUri(Uri uri)
        {
            if (uri != null)
            {
                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                if (proxy != null)
                {
                    return proxy.GetProxy(uri);
                }
            }

            return null;
        }

        /// <summary>
        /// Not supported here; every call throws.
        /// </summary>
        public void SetDefaultProxySetting()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
