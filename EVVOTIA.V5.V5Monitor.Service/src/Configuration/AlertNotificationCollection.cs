using System.Configuration;

namespace EVVOTIA.V5.V5Monitor.Service.Configuration
{
    #region Class: AlertNotificationCollection
    /// <summary>
    /// This class implements notification elements
    /// </summary>
    [ConfigurationCollection(typeof(NotificationConfigurationElement),
    CollectionType = ConfigurationElementCollectionType.BasicMap,
    AddItemName = "notification")]
    public class AlertNotificationCollection : ConfigurationElementCollection

    {
        /// <summary>
        /// Create new element of NotificationElement kind 
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for each "notification" entry it reads, before
            // the entry's attributes are filled in.
            return new NotificationConfigurationElement();
        }
        /// <summary>
        /// Indexer to use [] operation on collection
        /// </summary>
        /// <param name="id">Identifier key of element</param>
        public NotificationConfigurationElement this[string id]
        {
            get
            {
                // BaseGet returns null when no entry has this id, so the indexer yields null
                // rather than throwing.
                return (NotificationConfigurationElement)BaseGet(id);
            }
        }
        /// <summary>
        /// Overrid Method to  define key of element
        /// </summary>
        /// <param name="element">Element from which you will get identifier</param>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Only NotificationConfigurationElement instances yield a key; any other element type
            // gets a null key.
            if (element is NotificationConfigurationElement)
            {
                return ((NotificationConfigurationElement)element).Id;
            }
            return null;
        }
    }
#endregion
}
