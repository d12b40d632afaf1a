using System.Runtime.Serialization;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// A licence number and its 38-character code.
    /// </summary>
    [DataContract]
    public class UserLicence
    {
        [DataMember]
        public int LicenceNo { get; set; }

        [DataMember]
        public string LicenceCode { get; set; }
    }
}
