/*
 * Data contract pairing a decimal contract ID and a subscription key with a Token, serialized
 * under the keys contractID, subscriptionKey and token.
 */
using System.Runtime.Serialization;

namespace EVVOTIA.V5.Shared.Model
{
    [DataContract]
    public class AccessInfo
    {
        [DataMember(Name = "contractID")]
        public decimal ContractID { get; set; }

        [DataMember(Name = "subscriptionKey")]
        public string SubscriptionKey { get; set; }

        [DataMember(Name = "token")]
        public Token Token { get; set; }
    }
}
