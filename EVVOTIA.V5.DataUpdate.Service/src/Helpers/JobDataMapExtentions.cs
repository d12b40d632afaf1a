/*
 * Reads a required value from a Quartz JobDataMap and converts it to the requested type.
 */
using Quartz;
using System;

namespace EVVOTIA.V5.DataUpdate.Service.Helpers
{
    public static class JobDataMapExtentions
    {
        public static T GetValue<T>(this JobDataMap jobDataMap, string key)
        {
            Throw.IfNull(jobDataMap, "jobDataMap");
            object value = null;
            jobDataMap.TryGetValue(key, out value);
            Throw.IfNull(value, "jobDataMap." + key);
            try
            {
                // ChangeType converts IConvertible values, such as the string "5" to int; other
                // values fall back to a plain cast.
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (InvalidCastException)
            {
                return (T)value;
            }
        }
    }
}
