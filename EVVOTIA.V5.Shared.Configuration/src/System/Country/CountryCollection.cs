/*
 * BasicMap collection of <country> elements keyed by their Id. CreateNewElement supplies the
 * instances the configuration system fills while reading, and an element of another type gets a
 * null key.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Country
{
    [ConfigurationCollection(typeof(CountryConfigurationElement),
        CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "country")]
    internal class CountryCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new CountryConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element is CountryConfigurationElement ? ((CountryConfigurationElement)element).Id : null;
        }
    }
}
