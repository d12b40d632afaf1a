/*
 * Turns message ids into notification texts through a NotificationManager, in whatever language
 * UISettings.ISOLanguage gives at the moment of each call.
 */
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.Interface;

namespace EVVOTIA.V5.Shared.UI.Styles.Common
{
    /// <summary>
    /// The texts of message ids in the user's interface language.
    /// </summary>
    public static class Tools
    {
        private static readonly NotificationManager Notifications = new NotificationManager();

        public static string GetNotificationTranslation(int messageId)
        {
            return GetNotificationTranslation(Notifications, messageId);
        }

        public static string GetNotificationTranslation(INotificationManager notificationManager, int messageId, IEnumerable<string> parameters = null)
        {
            // Parameters become an object array for the manager; null parameters stay null rather
            // than becoming an empty array.
            return notificationManager.GetNotificationText(messageId, UISettings.ISOLanguage, parameters?.Cast<object>().ToArray());
        }
    }
}
