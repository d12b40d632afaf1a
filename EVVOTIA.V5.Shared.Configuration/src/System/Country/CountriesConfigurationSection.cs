/*
 * Configuration section whose empty-named, required default collection lets <country> elements sit
 * directly under the section element, without a wrapper element.
 */
using System.Configuration;

namespace EVVOTIA.V5.Shared.Configuration.System.Country
{
    internal class CountriesConfigurationSection : ConfigurationSection
    {
        private const string CountriesProperty = "";

        [ConfigurationProperty(CountriesProperty, IsRequired = true, IsKey = false, IsDefaultCollection = true)]
        internal CountryCollection Countries
        {
            get => (CountryCollection)base[CountriesProperty];
            set => base[CountriesProperty] = value;
        }
    }
}
