using System;
using System.Runtime.Serialization;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// An installed database as the database settings list it.
    /// </summary>
    [DataContract]
    public class DatabaseConfig : DatabaseInfo
    {
        [DataMember]
        public DateTime? Date { get; set; }

        [DataMember]
        public int SubjectGroupId { get; set; }

        [DataMember]
        public string Server { get; set; }
    }
}
