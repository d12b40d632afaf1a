/*
 * A plain data-contract copy of the proxy settings, so the Data Update service's GetProxy can send
 * them to other programs; each interface property is a data member.
 */
using System.Runtime.Serialization;
using EVVOTIA.V5.Shared.Model.Proxy;

namespace EVVOTIA.V5.Shared.Model
{
    /// <summary>
    /// Proxy settings as the Data Update service hands them to other programs.
    /// </summary>
    [DataContract]
    public class UserProxyDTO : IUserProxyDTO
    {
        [DataMember]
        public string ProxyConfigurationPath { get; set; }

        [DataMember]
        public ProxyType ProxyType { get; set; }

        [DataMember]
        public string ProxyHost { get; set; }

        /// <summary>
        /// No range is enforced here; an unset port is simply zero, the int default.
        /// </summary>
        [DataMember]
        public int ProxyPort { get; set; }

        [DataMember]
        public string ProxyUserName { get; set; }

        [DataMember]
        public string ProxyPassword { get; set; }

        [DataMember]
        public AuthenticationScheme ProxyAuthenticationScheme { get; set; }
    }
}
