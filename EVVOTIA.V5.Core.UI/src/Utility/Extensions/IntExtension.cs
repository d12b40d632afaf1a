using System;

namespace EVVOTIA.V5.Core.UI.Utility.Extensions
{
    public static class IntExtension
    {
        /// <summary>
        /// Repeat <paramref name="action"/> X amount of times
        /// </summary>
        /// <param name="times"></param>
        /// <param name="action"></param>
        public static void Repeat(this int times, Action action)
        {
            // A zero or negative times runs nothing. A null action is ignored.
            if (action == null)
            {
                return;
            }
            for (int i = 0; i < times; i++)
                action();
        }
    }
}
