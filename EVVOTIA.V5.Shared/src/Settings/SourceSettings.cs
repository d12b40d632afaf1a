namespace EVVOTIA.V5.Shared.Settings
{
    /// <summary>
    /// Where a setting is kept. The parts name the same store in many ways; each spelling is a
    /// same-value alias. A read looks in the store first, then in the stores below it: the user
    /// settings fall back on the installation's, and those on the options file.
    /// </summary>
    public enum SourceSettings
    {
        /// <summary>user.ini in UserPath.</summary>
        User = 0,
        Default = User,
        EVVOTIASettingsProvider = User,
        Workbook = User,

        /// <summary>evvotia.ini in EvvotiaPath, the installation's settings.</summary>
        System = 1,
        LLPLicense = System,
        Config = System,

        /// <summary>The registry, HKEY_CURRENT_USER\Software\EVVOTIA\V5\{section}.</summary>
        Registry = 2,
        REGISTRY = Registry,
        NewRegistered = Registry,

        /// <summary>The registry, then the options file.</summary>
        RegAndThenOptFile = 3,

        /// <summary>The options file, address.ini in EvvotiaPath: server addresses and timeouts.</summary>
        Application = 4,
        ApplicationWide = Application,
        EVVOTIAApplicationAppConfig = Application,
        Evvotia = Application,
        Xml = Application,
        EXTERNAL_XML = Application,

        /// <summary>USER.ini of the template user profile that new profiles are copied from.</summary>
        Template = 5
    }
}
