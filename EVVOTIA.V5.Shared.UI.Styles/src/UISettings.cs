using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The user's interface settings, read from the user settings (user.ini) of SettingsProvider,
    /// or of the current user's profile while none is set.
    /// </summary>
    public static class UISettings
    {
        private const string DefaultISOLanguage = "en-IN";

        private static IJATOSettingsProvider _settingsProvider;

        public static IJATOSettingsProvider SettingsProvider
        {
            get => _settingsProvider ?? (_settingsProvider = new EVVOTIASettingsProvider());
            set => _settingsProvider = value;
        }

        /// <summary>The interface language, an ISO name such as "en-GB" ([User] UILanguage).</summary>
        public static string ISOLanguage
        {
            get
            {
                var language = SettingsProvider.Query<string>(SourceSettings.User, "User", "UILanguage", DefaultISOLanguage);
                return string.IsNullOrEmpty(language) ? DefaultISOLanguage : language;
            }
        }

        /// <summary>The interface language as the monitor's texts name it: the region of the ISO
        /// name, e.g. "GB" for "en-GB".</summary>
        public static string EVVOTIALanguage
        {
            get
            {
                var iso = ISOLanguage;
                return iso.Substring(iso.IndexOf('-') + 1).ToUpperInvariant();
            }
        }

        /// <summary>The language id of the database output ([User] Language, 19 when unset).</summary>
        public static int DatabaseLanguageId => SettingsProvider.Query<int>(SourceSettings.User, "User", "Language", 19);

        /// <summary>The installed licence number ([Licence Control] LicenceNo, 0 when unset).</summary>
        public static int Licence => SettingsProvider.Query<int>(SourceSettings.User, "Licence Control", "LicenceNo", 0);
    }
}
