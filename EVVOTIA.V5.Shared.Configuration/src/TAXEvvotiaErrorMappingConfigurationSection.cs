/*
 * Section whose empty-named, required default collection lets <TAXErrorCode> elements sit directly
 * under the section element; ErrorCode gives access to them as a collection keyed by Id.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration
{
    public class TAXEvvotiaErrorMappingConfigurationSection : ConfigurationSection
    {
        private const string ErrorCodeProperty = "";

        [ConfigurationProperty(ErrorCodeProperty, IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        public TAXErrorCodeCollection ErrorCode
        {
            get
            {
                return (TAXErrorCodeCollection)base[ErrorCodeProperty];
            }

            set
            {
                base[ErrorCodeProperty] = value;
            }
        }
    }
}
