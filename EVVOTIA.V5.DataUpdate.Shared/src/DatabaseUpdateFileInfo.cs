using System;
using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// An update file known by its name and its timestamp (UTC).
    /// </summary>
    [DataContract]
    public class DatabaseUpdateFileInfo
    {
        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Whether the other file info names the same update.
        /// </summary>
        public bool Compare(DatabaseUpdateFileInfo info)
        {
            return info != null && Compare(info.Filename, info.Timestamp);
        }

        /// <summary>
        /// Whether the file name (without its folder, ignoring case) and the timestamp name this
        /// update. Timestamps are compared to the second: the database engine keeps no fractions,
        /// while a file's write time has them.
        /// </summary>
        public bool Compare(string filename, DateTime timestamp)
        {
            return string.Equals(System.IO.Path.GetFileName(Filename), System.IO.Path.GetFileName(filename), StringComparison.OrdinalIgnoreCase)
                && Timestamp.Ticks / TimeSpan.TicksPerSecond == timestamp.Ticks / TimeSpan.TicksPerSecond;
        }
    }
}
