/*
 * Presents a user proxy configuration as a bindable settings page. The value properties read and
 * write straight through to the wrapped configuration object, so edits reach it at once, before
 * Save is called. ControlStates derives five field enable flags from the current proxy type and
 * authentication scheme. It runs once during construction through Load, and again after each
 * change to the type or scheme. Save hands persistence to the configuration object.
 */
using System;
using EVVOTIA.V5.Shared.Model.Proxy;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Runtime.CompilerServices;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Class containing all properties for the Proxy settings page
    /// </summary>
    public class ProxyPageViewModel : TabPageViewModel
    {
        /// <summary>
        /// Wrapped configuration that every value property reads and writes; it is dereferenced
        /// during construction by Load, so a null argument fails there.
        /// </summary>
        private IUserProxyConfiguration _proxysettings;
        #region Private members

        /// <summary>
        /// The five enable flags are written by ControlStates through the public setters, so each
        /// change raises a notification for the bound field.
        /// </summary>
        private bool _isUserNameEnabled;
        private bool _isPasswordEnabled;
        private bool _isAuthenticationEnabled;
        private bool _isAddressEnabled;
        private bool _isPortEnabled;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ProxyPageViewModel(string headerKey, IUserProxyConfiguration proxy)
        {
            _header = headerKey;
            _isEnabled = true;
            _proxysettings = proxy;

            // Computes the initial enable flags from the configuration passed in, so bindings
            // start with states that match the stored type and scheme.
            Load();

        }
        #endregion;

        #region Interface Implementations
        /// <summary>
        /// Header name of Menu Page
        /// </summary>
        public override string Header
        {
            get
            {
                return LanguageManager.GetLanguageString(_header);
            }
        }

        /// <summary>
        /// Method to provide Menu enable state
        /// </summary>
        public override bool TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        /// <summary>
        /// Check if the proxy page has a valid selection
        /// </summary>
        /// <returns>true if valid selection</returns>
        public override bool IsValid()
        {
            // No checks are made: any combination of fields, including an empty host, is accepted.
            return true;
        }

        /// <summary>
        /// Method to load the proxy page state
        /// </summary>
        /// <returns>True if data was successfully loaded</returns>
        public override bool Load()
        {
            // Only the enable flags need refreshing, because the value properties read the
            // configuration on demand and hold no copies here.
            ControlStates();
            return true;
        }

        /// <summary>
        /// Works in two passes: the first picks flags by proxy type, the second decides user name
        /// and password from the scheme. Example: custom type with scheme Undefined leaves
        /// authentication, address and port enabled but user name and password disabled.
        /// </summary>
        private void ControlStates()
        {
            if (ProxyType == ProxyType.NO_PROXY_CONFIG)
            {
                IsUserNameEnabled = false;
                IsPasswordEnabled = false;
                IsAuthenticationEnabled = false;
                IsAddressEnabled = false;
                IsPortEnabled = false;
            }
            else if (ProxyType.SYSTEM_PROXY_CONFIG == ProxyType || ProxyType.AUTO_PROXY_CONFIG == ProxyType)
            {
                IsUserNameEnabled = true;
                IsPasswordEnabled = true;
                IsAuthenticationEnabled = true;
                IsAddressEnabled = false;
                IsPortEnabled = false;
            }
            else if (ProxyType.CUSTOM_PROXY_CONFIG == ProxyType)
            {
                IsUserNameEnabled =true;
                IsPasswordEnabled = true;
                IsAuthenticationEnabled = true;
                IsAddressEnabled = true;
                IsPortEnabled = true;
            }
            // Net effect: user name and password are enabled exactly when the type is not
            // NO_PROXY_CONFIG and the scheme is not Undefined, whatever the first pass set for
            // them.
            if (ProxyAuthenticationScheme == AuthenticationScheme.Undefined || ProxyType == ProxyType.NO_PROXY_CONFIG)
            {
                IsUserNameEnabled = false;
                IsPasswordEnabled = false;
                return;
            }
            IsUserNameEnabled = true;
            IsPasswordEnabled = true;
        }

        /// <summary>
        /// Method to save the proxy settings
        /// </summary>
        /// <returns>True if data was successfully saved</returns>
        public override bool Save()
        {
            // Returns true once the configuration's Save returns; nothing from that call is
            // checked here.
            _proxysettings.Save();
            return true;
        }

        #endregion
        #region Public Memebers
        /// <summary>
        /// Reads automatic configuration as system configuration, so the page shows one choice for
        /// both, while the setter stores whatever it is given. Example: a stored AUTO_PROXY_CONFIG
        /// reads back as SYSTEM_PROXY_CONFIG, and choosing system then overwrites it with
        /// SYSTEM_PROXY_CONFIG.
        /// </summary>
        public ProxyType ProxyType
        {
            get
            {
                if (_proxysettings.ProxyType.Equals(ProxyType.AUTO_PROXY_CONFIG))
                {
                    return ProxyType.SYSTEM_PROXY_CONFIG;
                }
                else
                {
                    return _proxysettings.ProxyType;
                }
            }
            set
            {
                // Store first, because ControlStates reads the type through the getter and must
                // see the new value.
                _proxysettings.ProxyType = value;
                ControlStates();
                OnPropertyChanged();
            }
        }

        public AuthenticationScheme ProxyAuthenticationScheme
        {
            get
            {
                return _proxysettings.ProxyAuthenticationScheme;
            }
            set
            {
                // Stored before ControlStates runs so the second pass uses the new scheme.
                _proxysettings.ProxyAuthenticationScheme = value;
                ControlStates();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shown as text for an input box, while the configuration holds an integer.
        /// </summary>
        public string ProxyPort
        {
            get
            {
                return _proxysettings.ProxyPort.ToString();
            }
            set
            {
                // An empty string is ignored, so clearing the box keeps the previous port; other
                // text goes through Convert.ToInt32, which throws FormatException for non-numeric
                // text and OverflowException outside the int range.
                if (value.Length > 0)
                {
                    _proxysettings.ProxyPort = Convert.ToInt32(value);
                    OnPropertyChanged();
                }
            }
        }

        public string ProxyUserName
        {
            get
            {
                return _proxysettings.ProxyUserName;
            }
            set
            {
                _proxysettings.ProxyUserName = value;
                OnPropertyChanged();
            }
        }

        public string ProxyHost
        {
            get
            {
                return _proxysettings.ProxyHost;
            }
            set
            {
                _proxysettings.ProxyHost = value;
                OnPropertyChanged();
            }
        }

        public string ProxyPassword
        {
            get
            {
                return _proxysettings.ProxyPassword;
            }
            set
            {
                _proxysettings.ProxyPassword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged, and ControlStates can
        /// assign this flag twice in one call.
        /// </summary>
        public bool IsUserNameEnabled
        {
            get
            {
                return _isUserNameEnabled;
            }
            set
            {
                _isUserNameEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsPasswordEnabled
        {
            get
            {
                return _isPasswordEnabled;
            }
            set
            {
                _isPasswordEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsAuthenticationEnabled
        {
            get
            {
                return _isAuthenticationEnabled;
            }
            set
            {
                _isAuthenticationEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsAddressEnabled
        {
            get
            {
                return _isAddressEnabled;
            }
            set
            {
                _isAddressEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsPortEnabled
        {
            get
            {
                return _isPortEnabled;
            }
            set
            {
                _isPortEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion

    }
}
