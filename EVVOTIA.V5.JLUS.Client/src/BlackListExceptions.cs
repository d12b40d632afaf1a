/*
 * Defines the four BlackList failure types: invalid header, decode failure, encode failure and
 * wrong file name. Each passes a fixed message and an optional inner exception to the
 * BlackListException base, and the decode and encode types carry the underlying exception.
 */
using System;

namespace EVVOTIA.V5.JLUS.Client
{
    public class BlackListInvalidHeaderException : BlackListException
    {
        public BlackListInvalidHeaderException()
            : base("Supplied data does not contain a valid Blacklist header.", null)
        { }
    }

    public class BlackListHeaderDecodeException : BlackListException
    {
        public BlackListHeaderDecodeException(Exception innerException)
            : base("The Blacklist header could not be decoded.", innerException)
        { }
    }

    public class BlackListHeaderEncodeException : BlackListException
    {
        public BlackListHeaderEncodeException(Exception innerException)
            : base("Failed to encode header", innerException)
        { }
    }

    public class BlackListInvalidFilenameException : BlackListException
    {
        /// <summary>
        /// The message is built from DefaultFileName, so it names the same file that CheckFileSpec
        /// enforces.
        /// </summary>
        public BlackListInvalidFilenameException()
            : base($"A Blacklist file must be called {BlackList.DefaultFileName}", null)
        { }
    }
}
