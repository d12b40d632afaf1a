using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// The answer to a licence validation: the message id to show and its parameters.
    /// </summary>
    [DataContract]
    public class LicenceValidationResult
    {
        [DataMember]
        public bool IsValid { get; set; }

        [DataMember]
        public int MessageCode { get; set; }

        [DataMember]
        public List<string> MessageInformation { get; set; } = new List<string>();
    }
}
