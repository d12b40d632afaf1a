using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// A user-defined vehicle, query or segment of a database, known by its type and name.
    /// </summary>
    [DataContract]
    public class DatabaseUserDataItem
    {
        [DataMember]
        public UserDataType DataType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string SubjectGroup { get; set; }
    }
}
