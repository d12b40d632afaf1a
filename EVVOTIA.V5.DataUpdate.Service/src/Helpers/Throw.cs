namespace EVVOTIA.V5.DataUpdate.Service.Helpers
{
    using System;

    /// <summary>
    /// Various provides for helping throw exceptions.
    /// </summary>
    public static class Throw
    {
        /// <summary>
        /// Throws a <see cref="ArgumentNullException"/>  if the specified object is <c>NULL</c>.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <param name="argumentName">Name of the argument that is causing the exception.</param>
        public static void IfNull(object obj, string argumentName)
        {
            if (obj == null)
            {
                // Only null is rejected; empty strings and default values pass this check.
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Throws a <see cref="ArgumentException" /> if the specified condition is <c>true</c>.
        /// </summary>
        /// <param name="condition">The condition to check.</param>
        /// <param name="argumentName">Name of the argument that is causing the exception.</param>
        public static void If(bool condition, string argumentName)
        {
            if (condition)
            {
                // The argument name is passed as the exception message, not as ParamName.
                throw new ArgumentException(argumentName);
            }
        }
    }
}
