using System.Runtime.Serialization;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// A quick update offered for a database, as the remote status file describes it.
    /// </summary>
    [DataContract]
    public class DatabaseUpdate
    {
        [DataMember]
        public DatabaseInfo DatabaseInfo { get; set; }

        /// <summary>The country the update is for.</summary>
        [DataMember]
        public Country Country { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public DatabaseUpdateFileInfo FileInfo { get; set; }

        [DataMember]
        public bool IsInstalled { get; set; }

        [DataMember]
        public string Make { get; set; }

        [DataMember]
        public string Model { get; set; }
    }
}
