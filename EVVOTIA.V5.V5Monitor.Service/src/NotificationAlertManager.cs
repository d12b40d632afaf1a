using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using EVVOTIA.V5.V5Monitor.Service.Configuration;
using EVVOTIA.V5.V5Monitor.Shared;
using log4net;
using Newtonsoft.Json;

namespace EVVOTIA.V5.V5Monitor.Service
{
    /// <summary>
    /// Sends notifications as e-mail alerts through the alerts API (appSettings alertsAPIUrl, with
    /// the access token from statsLicUrl). The alertSettings section lists the message ids that are
    /// alerts; without it every notification is one. An alert that cannot be sent is queued in the
    /// storage's unsent alerts, and the queue is sent as one batch the next time.
    /// </summary>
    public class NotificationAlertManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string AlertSectionName = "alertSettings";

        private readonly NotificationAlertClient _alertClient;

        public NotificationAlertManager(string installationId)
        {
            InstallationId = installationId;
            _alertClient = new NotificationAlertClient(ConfigurationManager.AppSettings["statsLicUrl"], ConfigurationManager.AppSettings["alertsAPIUrl"]);
        }

        public string InstallationId { get; set; }

        public NotificationStorage NotificationStorage { get; set; }

        /// <summary>
        /// Whether alerts wait in the storage's queue.
        /// </summary>
        public bool AnyUnSentNotifications { get; set; }

        /// <summary>
        /// Sends the queued alerts as one batch and empties the queue; true when nothing is left to
        /// send.
        /// </summary>
        public bool ProcessUnSentNotification()
        {
            try
            {
                if (NotificationStorage == null)
                {
                    Log.Error("Failed to send the unsent alerts. The Notification storage is not set.");
                    return false;
                }

                var unsent = NotificationStorage.GetUnsentNotifications();
                AnyUnSentNotifications = unsent.Any();
                if (!AnyUnSentNotifications)
                {
                    return true;
                }

                Log.InfoFormat("Sending {0} unsent alerts...", unsent.Count);
                var alerts = unsent.Select(n => new AlertNotification(n, InstallationId)).ToList();
                if (!_alertClient.SendAlerts(alerts).Result)
                {
                    Log.Error("Failed to send the unsent alerts.");
                    return false;
                }

                NotificationStorage.DeleteUnsentNotificationsFromDB(unsent.Select(n => n.ID).ToList());
                AnyUnSentNotifications = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to send the unsent alerts.", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the notification when it is an alert; queues it when it cannot be sent.
        /// </summary>
        public void ProcessNotification(Notification notification)
        {
            if (!IsAlert(notification.MessageId))
            {
                return;
            }

            if (!Send(notification))
            {
                Log.ErrorFormat("Alert {0} not sent; it is queued.", notification.ID);
                NotificationStorage?.SetParameter(notification.ID);
                AnyUnSentNotifications = true;
            }
        }

        /// <summary>
        /// Sends the notification as an alert whatever its message id, to test the connection to the
        /// alerts API.
        /// </summary>
        public bool SendTestAPIAlert(Notification notification)
        {
            return Send(notification);
        }

        private bool Send(Notification notification)
        {
            try
            {
                var alert = new AlertNotification(notification, InstallationId);
                return _alertClient.SendAlert(alert.LicenceNumber, JsonConvert.SerializeObject(alert)).Result;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to send an alert.", ex);
                return false;
            }
        }

        private static bool IsAlert(int messageId)
        {
            var section = ConfigurationManager.GetSection(AlertSectionName) as AlertConfigurationSection;
            return section == null || section.Alerts[messageId.ToString()] != null;
        }
    }
}
