using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration
{
    /// <summary>
    /// Links one numeric response code to a Evvotia error code; all four attributes are required,
    /// and a value that cannot be converted, such as text in Id, fails when the section loads.
    /// </summary>
    public class TAXErrorCodeConfigurationElement : ConfigurationElement
    {
        private const string IdProperty = "id";
        private const string ResponseCodeProperty = "ResponseCode";
        private const string EvvotiaErrorCodeProperty = "EvvotiaErrorCode";
        private const string UIProperty = "UI";

        [ConfigurationProperty(IdProperty, IsRequired = true)]
        public int Id
        {
            get
            {
                return (int)base[IdProperty];
            }

            set
            {
                base[IdProperty] = value;
            }
        }

        [ConfigurationProperty(ResponseCodeProperty, IsRequired = true)]
        public int ResponseCode
        {
            get
            {
                return (int)base[ResponseCodeProperty];
            }

            set
            {
                base[ResponseCodeProperty] = value;
            }
        }

        [ConfigurationProperty(EvvotiaErrorCodeProperty, IsRequired = true)]
        public string EvvotiaErrorCode
        {
            get
            {
                return (string)base[EvvotiaErrorCodeProperty];
            }

            set
            {
                base[EvvotiaErrorCodeProperty] = value;
            }
        }

        /// <summary>
        /// Required, and must be a value the boolean converter accepts, such as true or false.
        /// </summary>
        [ConfigurationProperty(UIProperty, IsRequired = true)]
        public bool UI
        {
            get
            {
                return (bool)base[UIProperty];
            }
            set
            {
                base[UIProperty] = value;
            }
        }
    }
}
