/*
 * Wraps an ImportantNotification for display, turning its message id and parameters into localised
 * text through a notification manager shared by all instances. Message appends extra text taken
 * from the notification's Actions XML, while EmailMessage leaves it out. EvaluateParam and
 * EvaluateEmailParam let the wrapped notification expand a template, then substitute the matching
 * text for a {Message} placeholder.
 */
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Messaging.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.V5Monitor.Shared;
using EVVOTIA.V5.V5Monitor.Shared.UI.Helper;
using System.Linq;

namespace EVVOTIA.V5.V5Monitor.UI {
	public class ImportantNotificationItem : Notifier {
		private ImportantNotification _notification;
		/// <summary>
		/// Static and created by the first item constructed, then reused by every later item.
		/// </summary>
		private static INotificationManager _notificationManager;

		public ImportantNotificationItem(ImportantNotification notification) {
			if (_notificationManager == null) {
				_notificationManager = new NotificationManager();
			}

			_notification = notification;
		}

		/// <summary>
		/// Get the localised text message for this action message
		/// </summary>
		public string Message {
			get {
				string msg = _notificationManager.GetNotificationText(_notification.MessageId, UISettings.ISOLanguage, _notification.Parameters);
				if (_notification.Actions != null) {
					// Only the first ExtraText element found anywhere under Actions is used; when
					// there is none, FirstOrDefault passes null to the helper.
					msg = msg + " " + LocalisationHelper.GetLocalisedParamValue(_notification.Actions.Descendants("ExtraText").FirstOrDefault());
				}
				return msg;
			}
		}

        public string EmailMessage {
            get {
                string msg = _notificationManager.GetNotificationText(_notification.MessageId, UISettings.ISOLanguage, _notification.Parameters);
                return msg;
            }
        }
		public uint ID => _notification.ID;
		public NotificationType NotificationType => _notification.Type;

		public string EvaluateParam(string value) {
			var retValue = Value.EvaluateParam(value);

			// The Contains check avoids building Message, and its text lookup, when the template
			// has no placeholder.
			if (retValue.Contains("{Message}")) {
				retValue = retValue.Replace("{Message}", Message);
			}
			return retValue;
		}

		public string EvaluateEmailParam(string value) {
			var retValue = Value.EvaluateParam(value);

			if (retValue.Contains("{Message}")) {
				retValue = retValue.Replace("{Message}", EmailMessage);
			}
			return retValue;
		}

		public ImportantNotification Value => _notification;
		public System.Xml.Linq.XElement Actions => _notification.Actions;
	}
}
