/*
 * BasicMap collection of <TAXErrorCode> elements keyed by their integer Id. CreateNewElement
 * supplies instances for reading, and an element of another type gets a null key.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration
{
    [ConfigurationCollection(typeof(TAXErrorCodeConfigurationElement),
        CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "TAXErrorCode")]
    public class TAXErrorCodeCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TAXErrorCodeConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element is TAXErrorCodeConfigurationElement ? ((TAXErrorCodeConfigurationElement)element).Id : null;
        }
    }
}
