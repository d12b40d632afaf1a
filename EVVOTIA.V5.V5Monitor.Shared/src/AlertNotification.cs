using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace EVVOTIA.V5.V5Monitor.Shared
{
    public class AlertNotification
    {
        #region "ctor"

        public AlertNotification()
        {
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AlertNotification));

        public AlertNotification(Notification notification, string installationId = null)
        {
            int.TryParse(notification.Licence, out var licenceNumber);
            LicenceNumber = licenceNumber;
            MessageId = notification.MessageId;
            // Parameters are copied into a new list so later changes to the source collection are
            // not seen here.
            Parameters = notification.Parameters == null ? null : notification.Parameters.ToList();
            Type = notification.Type.Name();
            Source = notification.Sender.Name();
            Sent = notification.Sent.ToUniversalTime();
            ProductVersion = string.IsNullOrEmpty(notification.Version)
                ? new Version("0.0.0.0")
                : ToVersion(notification.Version);
            DatabaseName = notification.Database;
            UserName = notification.User;
            InstallationId = installationId;
        }
        #endregion

        /// <summary>
        /// Accepts a leading or trailing "v", e.g. "v5.2" gives 5.2.0.0. Returns null when the text
        /// does not parse, so ProductVersion can be null.
        /// </summary>
        private Version ToVersion(string text)
        {
            try
            {
                var v = new Version(text.Trim('v', 'V'));
                // Version reports -1 for components missing from the text, and the four-part
                // constructor rejects negatives, so missing parts are clamped to 0.
                return new Version(ToPositive(v.Major),
                    ToPositive(v.Minor),
                    ToPositive(v.Build),
                    ToPositive(v.Revision));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to convert version: " + text, ex);
            }
            //on invalid version
            return null;
        }

        private int ToPositive(int value)
        {
            return value < 0 ? 0 : value;
        }

        /// <summary>
        /// id of installation for which notification is send
        /// </summary>
        public string InstallationId { get; set; }
        /// <summary>
        /// client ID
        /// </summary>
        public int LicenceNumber { get; set; }
        /// <summary>
        /// messageId
        /// </summary>
        public int MessageId { get; set; }
        /// <summary>
        /// parameters of message
        /// </summary>
        public IReadOnlyCollection<object> Parameters { get; set; }
        /// <summary>
        /// type of notification ex: info,error,etc
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// source of notification
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// date notification was send
        /// </summary>
        public DateTime Sent { get; set; }
        /// <summary>
        /// version of product from which notification comes
        /// </summary>
        public Version ProductVersion { get; set; }
        /// <summary>
        /// name of database from which notification comes
        /// </summary>
        public string DatabaseName { get; set; }
        /// <summary>
        /// user name of person who generated notification
        /// </summary>
        public string UserName { get; set; }
    }
}
