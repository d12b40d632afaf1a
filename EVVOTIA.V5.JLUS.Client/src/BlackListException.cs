using System;

namespace EVVOTIA.V5.JLUS.Client
{
    /// <summary>
    /// A sub class of the exception which we throw when we are trying to obtain something that has been
    /// blacklisted.
    /// </summary>
    public class BlackListException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlackListException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BlackListException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
