/*
 * Maps one country element of the configuration file onto typed properties, each read and written
 * through ConfigurationElement's indexer under its attribute-name constant. id, name and
 * evvotiaCode are required, so loading fails when one is missing; isoCode is optional, and
 * multiCountry falls back to false.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Country
{
    /// <summary>
    ///     Defines configuration for a country.
    ///     
    ///     Sample is:
    ///         <country id="1" name="GB" evvotiaCode="GB" isoCode="GB" multiCountry="false" />
    /// </summary>
    internal class CountryConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Each constant names both the XML attribute and the indexer key, so an attribute is
        /// renamed by changing only its constant.
        /// </summary>
        private const string IdProperty   = "id";
        private const string NameProperty = "name";
        private const string EvvotiaCodeProperty = "evvotiaCode";
        private const string IsoCodeProperty = "isoCode";
        private const string MultiCountryProperty = "multiCountry";
        #region Properties/Indexors

        [ConfigurationProperty(IdProperty, IsRequired = true)]
        public int Id
        {
            get { return (int)this[IdProperty]; }
            set { this[IdProperty] = value; }
        }

        [ConfigurationProperty(NameProperty, IsRequired = true)]
        public string Name
        {
            get { return (string)this[NameProperty]; }
            set { this[NameProperty] = value; }
        }

        [ConfigurationProperty(EvvotiaCodeProperty, IsRequired = true)]
        public string EvvotiaCode
        {
            get { return (string)this[EvvotiaCodeProperty]; }
            set { this[EvvotiaCodeProperty] = value; }
        }

        [ConfigurationProperty(IsoCodeProperty, IsRequired = false)]
        public string IsoCode
        {
            get { return (string)this[IsoCodeProperty]; }
            set { this[IsoCodeProperty] = value; }
        }

        [ConfigurationProperty(MultiCountryProperty, IsRequired = false, DefaultValue = false)]
        public bool MultiCountry
        {
            // The cast always has a value because DefaultValue supplies false when the attribute
            // is absent.
            get { return (bool)this[MultiCountryProperty]; }
            set { this[MultiCountryProperty] = value; }
        }

        #endregion
    }
}
