using System.Runtime.Serialization;

namespace EVVOTIA.V5.DataUpdate.Shared
{
    /// <summary>
    /// The fault the service returns when an operation fails.
    /// </summary>
    [DataContract]
    public class DataUpdateServiceFault
    {
        [DataMember]
        public string Message { get; set; }
    }
}
