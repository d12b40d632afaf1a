/*
 * Defines the configuration schema that maps error ids to response codes and error code strings.
 * The section holds a default collection of ErrorCode elements keyed by id. Each element carries a
 * response code, an error code string and two booleans, UI and V5Monitor, and all five attributes
 * are required.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration
{
    public class WLTPEvvotiaErrorMappingConfigurationSection : ConfigurationSection
    {
        private const string ErrorCodeProperty = "";
        [ConfigurationProperty(ErrorCodeProperty, IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        public ErrorCodeCollection ErrorCode
        {
            get
            {
                return (ErrorCodeCollection)this[ErrorCodeProperty];
            }
            set
            {
                this[ErrorCodeProperty] = value;
            }
        }
    }

    /// <summary>
    /// BasicMap: each item is written as an ErrorCode element directly inside the section, with no
    /// add, remove or clear tags. The configuration reader calls CreateNewElement for each one.
    /// </summary>
    [ConfigurationCollection(typeof(ErrorCodeConfigurationElement), CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "ErrorCode")]
    public class ErrorCodeCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ErrorCodeConfigurationElement();
        }

        /// <summary>
        /// Elements are keyed by Id. Any other element type gets a null key, though
        /// CreateNewElement only ever builds this type.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element is ErrorCodeConfigurationElement)
            {
                return ((ErrorCodeConfigurationElement)element).Id;
            }

            return null;
        }
    }

    public class ErrorCodeConfigurationElement : ConfigurationElement
    {
        private const string IdProperty = "id";
        /// <summary>
        /// As with the other required attributes, an element without id makes loading the section
        /// fail with a ConfigurationErrorsException.
        /// </summary>
        [ConfigurationProperty(IdProperty, IsRequired = true)]
        public int Id
        {
            get
            {
                return (int)this[IdProperty];
            }
            set
            {
                this[IdProperty] = value;
            }
        }

        private const string ResponseCodeProperty = "ResponseCode";
        [ConfigurationProperty(ResponseCodeProperty, IsRequired = true)]
        public int ResponseCode
        {
            get
            {
                return (int)this[ResponseCodeProperty];
            }
            set
            {
                this[ResponseCodeProperty] = value;
            }
        }

        private const string EvvotiaErrorCodeProperty = "EvvotiaErrorCode";
        [ConfigurationProperty(EvvotiaErrorCodeProperty, IsRequired = true)]
        public string EvvotiaErrorCode
        {
            get
            {
                return (string)this[EvvotiaErrorCodeProperty];
            }
            set
            {
                this[EvvotiaErrorCodeProperty] = value;
            }
        }

        private const string UIProperty = "UI";
        [ConfigurationProperty(UIProperty, IsRequired = true)]
        public bool UI
        {
            get
            {
                return (bool)this[UIProperty];
            }
            set
            {
                this[UIProperty] = value;
            }
        }

        private const string V5MonitorProperty = "V5Monitor";
        [ConfigurationProperty(V5MonitorProperty, IsRequired = true)]
        public bool V5Monitor
        {
            get
            {
                return (bool)this[V5MonitorProperty];
            }
            set
            {
                this[V5MonitorProperty] = value;
            }
        }
    }
}
