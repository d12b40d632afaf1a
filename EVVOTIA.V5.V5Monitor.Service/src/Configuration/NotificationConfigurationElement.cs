/*
 * Defines a configuration element with one required string attribute, id, which is stored and read
 * through the base ConfigurationElement indexer.
 */
namespace EVVOTIA.V5.V5Monitor.Service.Configuration
{
    using System.Configuration;

    public class NotificationConfigurationElement : ConfigurationElement
    {
        private const string IdProperty = "id";

        [ConfigurationProperty(IdProperty, IsRequired = true)]
        public string Id
        {
            get
            {
                return (string)this[IdProperty];
            }
            set
            {
                this[IdProperty] = value;
            }
        }
    }
}
