namespace EVVOTIA.V5.Shared.Model.Proxy
{
    /// <summary>
    /// How a program reaches the network. The parts name the same setting in several ways; each
    /// spelling is a same-value alias.
    /// </summary>
    public enum ProxyType
    {
        NoProxy = 0,
        NONE = NoProxy,
        NO_PROXY_CONFIG = NoProxy,

        /// <summary>The user's system (Internet Explorer) proxy.</summary>
        IESetting = 1,
        SYSTEM_PROXY_CONFIG = IESetting,
        User = IESetting,

        /// <summary>A proxy host and port given in the settings.</summary>
        CustomSetting = 2,
        CUSTOM_PROXY_CONFIG = CustomSetting,
        MANUAL = CustomSetting,
        HttpProxy = CustomSetting,

        /// <summary>The proxy found by automatic detection.</summary>
        AUTO_PROXY_CONFIG = 3,
        AUTOMATIC = AUTO_PROXY_CONFIG,

        AUTOMATIC_OPEN_JAW_ONLY = 4,

        SocksProxy = 5
    }
}
