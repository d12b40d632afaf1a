using System;
using System.Configuration;
using System.Reflection;

namespace EVVOTIA.V5.Shared.Configuration
{
    public static class ConfigurationCloner
    {
        /// <summary>
        /// Create a deep copy of the given configuration section using reflection.
        /// <exception cref="ArgumentNullException">This exception is thrown if the section parameter is null.</exception>
        /// </summary>
        /// <param name="section"></param>
        /// <returns>The cloned section.</returns>
        public static ConfigurationSection CloneSection(ConfigurationSection section)
        {
            if (section == null)
            {
                throw new ArgumentNullException(nameof(section));
            }

            return (ConfigurationSection)CloneElement(section);
        }

        /// <summary>
        /// Create a deep copy of the given configuration element using reflection.
        /// <exception cref="ArgumentNullException">This exception is thrown if the sourceElement parameter is null.</exception>
        /// </summary>
        /// <param name="sourceElement"></param>
        /// <returns>The cloned element.</returns>
        public static ConfigurationElement CloneElement(ConfigurationElement sourceElement)
        {
            if (sourceElement == null)
            {
                throw new ArgumentNullException(nameof(sourceElement));
            }

            // Requires a public parameterless constructor on the element type, since the copy is
            // created by reflection.
            var target = (ConfigurationElement)Activator.CreateInstance(sourceElement.GetType());

            foreach (PropertyInformation prop in sourceElement.ElementInformation.Properties)
            {
                // Only properties set in the source are copied; defaults are left for the new
                // instance to supply.
                if (prop.ValueOrigin != PropertyValueOrigin.Default)
                {
                    // some elements will throw an exception if checking the value of an inherited and unmodified attribute
                    // for example if the validation property is set (even to a regex) and accessed for an unmodified instance of the ImageSizeElementLargeWide element
                    // for this reason we call prop.Value in a try/catch
                    try
                    {
                        if (prop.Value == null)
                        {
                            continue; // don't need to set the value as it is the same as default
                        }
                    }
                    catch
                    {
                        // Continue into the next loop as there's no value to copy from
                        continue;
                    }

                    var targetProp = target.ElementInformation.Properties[prop.Name];

                    // Collections are checked before plain elements because a collection is also a
                    // ConfigurationElement and needs its children copied too.
                    if (typeof(ConfigurationElementCollection).IsAssignableFrom(prop.Type))
                    {
                        var sourceCollectionElement = (ConfigurationElementCollection)prop.Value;
                        var clonedCollection = CloneElementCollection(sourceCollectionElement);
                        targetProp.Value = clonedCollection;
                    }
                    else if (typeof(ConfigurationElement).IsAssignableFrom(prop.Type))
                    {
                        var childElement = (ConfigurationElement)prop.Value;
                        var clonedElement = CloneElement(childElement);
                        targetProp.Value = clonedElement;
                    }
                    else
                    {
                        // Scalar values are assigned directly, so reference-type values end up
                        // shared between source and copy.
                        targetProp.Value = prop.Value;
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// Copies a collection's own settings and then each child in order; the copy keeps the
        /// source key rules because it is the same type.
        /// </summary>
        public static ConfigurationElementCollection CloneElementCollection(
            ConfigurationElementCollection sourceCollection)
        {
            if (sourceCollection == null)
            {
                throw new ArgumentNullException(nameof(sourceCollection));
            }

            // Get a new collection with all of the collection settings
            var target = (ConfigurationElementCollection)CloneElement(sourceCollection);

            // Clone all childrent of the collection
            foreach (ConfigurationElement sourceElement in sourceCollection)
            {
                var targetElement = CloneElement(sourceElement);
                // BaseAdd is protected, so it is called through reflection; a duplicate key raises
                // whatever the collection's own add rules raise.
                target.GetType()
                    .InvokeMember("BaseAdd",
                        BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance, null,
                        target, new object[] { targetElement });
            }

            // As well as explicitly cloning the BaseAdd() elements themselves, we need to
            // tell the new collection to explicitly <clear /> when serialising if the
            // source collection also did
            target.EmitClear = sourceCollection.EmitClear;

            return target;
        }
    }
}
