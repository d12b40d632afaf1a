using System;
using System.Linq;
using System.Reflection;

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

        /// <summary>
        /// The same pattern for any enum: the receiver is unused, and type is written only on
        /// success.
        /// </summary>
        public static bool TryParse<T>(this T _type, string value, bool ignoreCase, ref T type) where T : struct, Enum
        {
            try
            {
                type = (T)Enum.Parse(typeof(T), value, ignoreCase);
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The name stored and sent for the value: the first name the enum declares for it, as
        /// the XML and WCF serializers write it. Enum.ToString may give any alias of the value.
        /// </summary>
        public static string Name<T>(this T value) where T : struct, Enum
        {
            var field = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null).Equals(value));
            return field == null ? value.ToString() : field.Name;
        }
    }
}
