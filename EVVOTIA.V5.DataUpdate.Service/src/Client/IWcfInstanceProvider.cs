namespace EVVOTIA.V5.DataUpdate.Service.Client
{
    using System.ServiceModel;

    /// <summary>
    /// Interface defining a wcf instance provider
    /// </summary>
    public interface IWcfInstanceProvider
    {
        #region IWcfServiceInstanceProvider Members

        /// <summary>
        /// Gets the service host instance.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <returns></returns>
        ServiceHost GetServiceHostInstance<T>() where T : class;

        /// <summary>
        /// Gets the current callback instance.
        /// </summary>
        /// <typeparam name="T">The type of the callback.</typeparam>
        /// <returns></returns>
        T GetCurrentCallbackInstance<T>();

        #endregion
    }
}
