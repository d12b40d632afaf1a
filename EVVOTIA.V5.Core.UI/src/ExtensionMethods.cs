/*
 * Runs an action on an object when it is non-null; otherwise runs the optional fallback, or does
 * nothing if none is given.
 */
using System;

namespace EVVOTIA.V5.Core.UI
{
    public static class ExtensionMethods
    {
        public static void IfNotNull<T>(this T obj, Action<T> action, Action actionIfNull = null) where T : class
        {
            if (obj != null)
                action(obj);
            else
            {
                if (actionIfNull != null)
                    actionIfNull();
            }
        }
    }
}
