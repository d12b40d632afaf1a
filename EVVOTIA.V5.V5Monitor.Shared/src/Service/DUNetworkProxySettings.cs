/*
 * Fetches the user's proxy configuration from the data update service over a WCF channel built
 * from the "DataUpdateServerProxy" endpoint configuration, and returns null when anything fails.
 */
namespace EVVOTIA.V5.V5Monitor.Shared.Service
{
    using System;
    using System.ServiceModel;
    using System.Reflection;
    using log4net;
    using EVVOTIA.V5.Shared.Model;
    using EVVOTIA.V5.Shared.Model.Proxy;

    public class DUNetworkProxySettings
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IUserProxyDTO GetProxyConfiguration()
        {
            try
            {
                // OpenChannel gets a factory callback and returns the typed service, with the
                // channel object in proxy, which is closed after the single call.
                var service = Client.OpenChannel(() => new ChannelFactory<IDataUpdateGetProxy>("DataUpdateServerProxy"), out var proxy);

                UserProxyDTO result = service.GetProxy();
                proxy.Close();

                return result;
            }
            catch (Exception e)
            {
                Log.Error("Failed to get DU proxy configuration", e);
            }

            // The error is only logged, so callers must handle null.
            return null;
        }
    }
}
