using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The databases configured in the service.
    /// </summary>
    [DataContract]
    public class UserConfiguration
    {
        [DataMember]
        public List<DatabaseConfiguration> Databases { get; set; }
    }
}
