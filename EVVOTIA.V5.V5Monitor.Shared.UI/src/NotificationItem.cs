/*
 * Wraps one Notification for binding and exposes its fields as read-only properties. Most
 * properties pass values straight through. Message asks a shared notification manager for the text
 * of the message ID, in the UI's ISO language and with the notification's parameters. Sender turns
 * the source into a translated label. The manager is static: the first item constructed creates
 * it, and every later item shares it.
 */
using System;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.Interface;

namespace EVVOTIA.V5.V5Monitor.Shared.UI
{
    public class NotificationItem : Notifier
    {
        #region Fields
        Notification _notification;
        /// <summary>
        /// Static so that one manager serves all items instead of one being built per item.
        /// </summary>
        static INotificationManager _notificationManager;
        #endregion

        #region Constructor
        public NotificationItem()
        {
            if (_notificationManager == null)
            {
                // inistanciate Notification manager
                _notificationManager = new NotificationManager();
            }
        }

        public NotificationItem(Notification notification)
        {
            if (_notificationManager == null)
            {
                // inistanciate Notification manager
                _notificationManager = new NotificationManager();
            }

            _notification = notification;            
        }
        #endregion

        #region Properties
        public uint ID
        {
            get => _notification.ID;
        }

        public NotificationType Type
        {
            get => _notification.Type;
        }

        public DateTime Sent
        {
            get => _notification.Sent;
        }

        public string Message
        {
            // The text is computed on every read and never stored, so it follows the current
            // UISettings.ISOLanguage each time a binding reads it.
            get
            {
                return _notificationManager.GetNotificationText(_notification.MessageId, UISettings.ISOLanguage, _notification.Parameters);
            }
        }

        public string Sender
        {
            // Uses the Translate extension, so a source with no label key shows its enum name.
            get => _notification.Sender.Translate();
        }

        public string User
        {
            get => _notification.User;
        }

        public string Computer
        {
            get => _notification.Computer;
        }

        public string Database
        {
            get => _notification.Database;
        }

        /// <summary>
        /// The same MessageId that Message uses as the lookup key for its text.
        /// </summary>
        public int MessageID
        {
            get => _notification.MessageId;
        }

        public bool Hidden
        {
            get => _notification.Hidden;
        }

        public bool Relayed
        {
            get => _notification.Relayed;
        }

        public bool RelayFail
        {
            get => _notification.RelayFail;
        }

        public string Licence
        {
            get => _notification.Licence;
        }

        public string Version
        {
            get => _notification.Version;
        }

        public string Build
        {
            get => _notification.Build;
        }
        #endregion
    }
}
