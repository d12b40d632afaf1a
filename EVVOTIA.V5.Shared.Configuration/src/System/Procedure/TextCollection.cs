/*
 * BasicMap collection of <text> elements keyed by Language. Unlike ProcedureCollection, its
 * indexer passes the key on unchanged, and it returns null for a null key or when no element has
 * that key.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    [ConfigurationCollection(typeof(TextConfigurationElement),
        CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "text")]
    public class TextCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new TextConfigurationElement();
        }

        public TextConfigurationElement this[string key]
        {
            get
            {
                if (key == null)
                {
                    return null;
                }

                return BaseGet(key) as TextConfigurationElement;
            }
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element is TextConfigurationElement ? ((TextConfigurationElement)element).Language : null;
        }
    }
}
