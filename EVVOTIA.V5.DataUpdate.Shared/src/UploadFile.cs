using System;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// A file streamed to the service: what it is and where it came from travel in the headers,
    /// its content in the body.
    /// </summary>
    [MessageContract]
    public class UploadFile
    {
        /// <summary>The file's name, without its folder.</summary>
        [MessageHeader(MustUnderstand = true)]
        public string Filename { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public FileType Type { get; set; }

        /// <summary>The database a database file is for.</summary>
        [MessageHeader(MustUnderstand = true)]
        public string DatabaseCode { get; set; }

        /// <summary>The folder the file was read from; the service skips the copy when it is the destination.</summary>
        [MessageHeader(MustUnderstand = true)]
        public string Path { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public DateTime? LastWriteTimeUtc { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream FileStream { get; set; }

        /// <summary>
        /// The MD5 hash of the file's content, in hexadecimal, by which the client and the service
        /// tell whether they see the same file.
        /// </summary>
        public static string GenerateFileChecksum(string filename)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
