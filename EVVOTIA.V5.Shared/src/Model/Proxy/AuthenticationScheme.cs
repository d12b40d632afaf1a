namespace EVVOTIA.V5.Shared.Model.Proxy
{
    /// <summary>
    /// How credentials are given to a proxy or server; the names for "none" are same-value aliases.
    /// </summary>
    public enum AuthenticationScheme
    {
        NoAuthentication = 0,
        Undefined = NoAuthentication,
        ANONYMOUS = NoAuthentication,
        Basic = 1,
        Ntlm = 2
    }
}
