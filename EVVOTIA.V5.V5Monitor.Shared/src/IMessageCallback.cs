/*
 * WCF callback contract named by IV5MonitorService: the calls the service pushes back to each
 * client connected over a duplex channel.
 */
using System.ServiceModel;

namespace EVVOTIA.V5.V5Monitor.Shared
{
    public interface IMessageCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnMessageAdded(Notification message);
        [OperationContract(IsOneWay = true)]
        void OnV5StatusChanged(SeverityLevel level, ImportantNotification[] message);
        /// <summary>
        /// Request-reply, unlike the others: the service's call waits until the client answers.
        /// </summary>
        [OperationContract]
        void SendDocServiceFailNotification(string docServiceUrl);
        [OperationContract(IsOneWay = true)]
        void OnValidateLicence();
    }
}
