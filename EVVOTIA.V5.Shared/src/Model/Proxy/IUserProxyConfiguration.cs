namespace EVVOTIA.V5.Shared.Model.Proxy
{
    /// <summary>
    /// Proxy settings kept in a configuration store that can be saved and read again.
    /// </summary>
    public interface IUserProxyConfiguration : IUserProxyDTO
    {
        void Save();

        void Refresh();
    }
}
