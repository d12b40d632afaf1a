/*
 * Data contracts for JSON serialization of access credentials. An AccessInfo holds a contract ID,
 * a subscription key and a nested Token, whose members map to the access_token, token_type and
 * expires_in fields.
 */
using System.Net.Http;
using log4net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Net.Http.Headers;

namespace DocService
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


    [DataContract]
    public class Token
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Kept exactly as received; nothing here converts this lifetime or tracks expiry.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }
    }
}
