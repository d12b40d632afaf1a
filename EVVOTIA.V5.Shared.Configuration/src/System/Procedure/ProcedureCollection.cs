/*
 * BasicMap collection of <procedure> elements keyed by "file:method" in lower case. File "Tax.dll"
 * with method "Run" is stored as "tax.dll:run".
 */
using System;
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Procedure
{
    [ConfigurationCollection(typeof(ProcedureConfigurationElement),
        CollectionType = ConfigurationElementCollectionType.BasicMap, AddItemName = "procedure")]
    public class ProcedureCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ProcedureConfigurationElement();
        }

        public ProcedureConfigurationElement this[string key]
        {
            get
            {
                if (key == null)
                {
                    return null;
                }

                // The lookup key is lowered the same way, so ["TAX.DLL:Run"] finds that entry; a
                // null key returns null instead of throwing.
                return BaseGet(key.ToLowerInvariant()) as ProcedureConfigurationElement;
            }
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return element is ProcedureConfigurationElement ? (((ProcedureConfigurationElement) element).File + ":" + ((ProcedureConfigurationElement) element).Method).ToLowerInvariant() : null;
        }
    }
}
