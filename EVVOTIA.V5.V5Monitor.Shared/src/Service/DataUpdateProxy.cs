/*
 * Requests the user licence from the data update service over a WCF channel built from the
 * "DataUpdateServer" endpoint configuration; any error is logged and null is returned.
 */
namespace EVVOTIA.V5.V5Monitor.Shared.Service
{
    using System;
    using System.ServiceModel;
    using System.Reflection;
    using log4net;
    using EVVOTIA.V5.Shared.Model;

    public class DataUpdateProxy
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UserLicence GetLicence()
        {
            try
            {
                // Same channel pattern as the proxy settings lookup: the proxy out value is closed
                // once GetLicence has returned.
                var service = Client.OpenChannel(() => new ChannelFactory<IDataUpdateGetLicence>("DataUpdateServer"), out var proxy);

                UserLicence result = service.GetLicence();
                proxy.Close();

                return result;
            }
            catch (Exception e)
            {
                Log.Error("Failed to get Data Update licence", e);
            }

            return null;
        }
    }
}
