using System.Runtime.Serialization;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// The access the doc service gives a licence to a licensed API: its contract, subscription
    /// key and token.
    /// </summary>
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
