/*
 * Defines a configuration section whose required default collection holds the alert notification
 * entries, read and written as AlertNotificationCollection through the base indexer under one
 * property key.
 */
namespace EVVOTIA.V5.V5Monitor.Service.Configuration
{
    using System.Configuration;
    
    public class AlertConfigurationSection : ConfigurationSection
    {
        private const string property = "";

        [ConfigurationProperty(property, IsDefaultCollection = true, IsRequired = true)]
        public AlertNotificationCollection Alerts
        {
            get
            {
                return ((AlertNotificationCollection)(this[property]));
            }
            set
            {
                this[property] = value;
            }
        }
    }
}
