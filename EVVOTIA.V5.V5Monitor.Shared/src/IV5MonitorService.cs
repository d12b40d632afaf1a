/*
 * Declares the monitor service's WCF contracts. IV5MonitorServiceBase holds request-reply
 * operations for settings, status, notifications, licensed procedures and restarting services.
 * IV5MonitorService adds Subscribe and Unsubscribe and names IMessageCallback as its callback
 * contract. A client of IV5MonitorService therefore needs a duplex channel, over which it receives
 * pushed messages.
 */
using System.Collections.Generic;
using System.ServiceModel;

using EVVOTIA.V5.Shared.Settings;

namespace EVVOTIA.V5.V5Monitor.Shared
{
    [ServiceContract(CallbackContract = typeof(IMessageCallback))]
    public interface IV5MonitorService : IV5MonitorServiceBase
    {
        [OperationContract]
        bool Subscribe(string user, bool isAdmin);
        [OperationContract]
        bool Unsubscribe();
    }

    /// <summary>
    /// No callback contract here, so these operations can be used over a plain request-reply
    /// binding.
    /// </summary>
    [ServiceContract]
    public interface IV5MonitorServiceBase
    {
        [OperationContract]
        bool IsAlive();
        [OperationContract]
        List<System.Uri> TestAPIConnectivity();
        [OperationContract]
        bool SaveSettings(V5MonitorConfiguration settings);
        [OperationContract]
        bool SaveNotificationConsentSettings(bool canSend);
        [OperationContract]
        V5MonitorConfiguration LoadSettings();
        /// <summary>
        /// The level and messages reach the client in the same reply as the bool.
        /// </summary>
        [OperationContract]
        bool GetStatus(string user, out SeverityLevel level, out ImportantNotification[] messages);
        [OperationContract]
        bool RestartService(string name);
        [OperationContract]
        bool SendNotification(Notification message);
        [OperationContract]
        bool AddRelayNotification(Notification message);
        [OperationContract]
        List<Notification> GetNotifications(string user, string machine, bool includeHidden = false);
        [OperationContract]
        List<System.Tuple<string, System.DateTime?, System.DateTime?>> GetLicensedProcedures();
        [OperationContract]
        void ClearInfoNotifications();
    }
}
