namespace EVVOTIA.V5.Shared.Model.Proxy
{
    /// <summary>
    /// The proxy settings as they are handed between programs.
    /// </summary>
    public interface IUserProxyDTO
    {
        string ProxyConfigurationPath { get; set; }

        ProxyType ProxyType { get; set; }

        string ProxyHost { get; set; }

        int ProxyPort { get; set; }

        string ProxyUserName { get; set; }

        string ProxyPassword { get; set; }

        AuthenticationScheme ProxyAuthenticationScheme { get; set; }
    }
}
