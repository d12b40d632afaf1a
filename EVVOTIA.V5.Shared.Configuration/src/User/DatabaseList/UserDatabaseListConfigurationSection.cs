/*
 * Configuration section whose one property is a key/value collection marked as the default
 * collection, so its entries sit directly inside the section element; UserDatabaseList reads and
 * writes its database entries through it.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace EVVOTIA.V5.Shared.Configuration.User.DatabaseList
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Required by framework")]
    internal class UserDatabaseListConfigurationSection : ConfigurationSection
    {
        private const string DatabasesProperty = "";
        [ConfigurationProperty(DatabasesProperty, IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        internal KeyValueConfigurationCollection Databases
        {
            get
            {
                return (KeyValueConfigurationCollection)this[DatabasesProperty];
            }
            set
            {
                this[DatabasesProperty] = value;
            }
        }
    }
}
