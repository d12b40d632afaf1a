using System;

// ReSharper disable once CheckNamespace
namespace EVVOTIA.V5.V5Monitor.Shared
{
    public static class Extensions
    {
        /// <summary>
        /// Extension form lets a NotificationType value call this; the receiver is ignored. On any
        /// parse failure (null, empty, unknown name) returns false and leaves type unchanged.
        /// </summary>
        public static bool TryParse(this NotificationType _type, string value, bool ignoreCase, ref NotificationType type)
        {
            try
            {
                var t = (NotificationType)Enum.Parse(typeof(NotificationType), value, ignoreCase);
                type = t;
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Same pattern for NotificationSource: the receiver is unused, and type is written only on
        /// success.
        /// </summary>
        public static bool TryParse(this NotificationSource _type, string value, bool ignoreCase, ref NotificationSource type)
        {
            try
            {
                var t = (NotificationSource)Enum.Parse(typeof(NotificationSource), value, ignoreCase);
                type = t;
                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
