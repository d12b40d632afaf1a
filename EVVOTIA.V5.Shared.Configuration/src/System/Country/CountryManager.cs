/*
 * Reads the countries section from the system configuration, or uses an empty section when it is
 * missing or of another type. GetCountry scans that section for a matching code and caches each
 * Country it builds. The system configuration must already be loaded, since the constructor calls
 * GetSection on it.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Shared.Configuration.System.Country
{
    public class CountryManager : ICountryManager
    {
        private readonly CountriesConfigurationSection _configSection;

        public CountryManager()
            : this("countries")
        {
        }

        /// <summary>
        /// Keys ignore case, so "de" and "DE" share one cache entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Model.Country> _countryCache =
            new ConcurrentDictionary<string, Model.Country>(StringComparer.OrdinalIgnoreCase);

        public CountryManager(string configSection)
        {
            var configuration = ConfigurationSystem.GetSystemConfiguration();
            var section = configuration.GetSection(configSection);

            // When the section is absent or of another type, an empty section is used, and every
            // lookup then returns null.
            if (section != null && section is CountriesConfigurationSection)
            {
                _configSection = configuration.GetSection(configSection) as CountriesConfigurationSection;
            }
            else
            {
                _configSection = new CountriesConfigurationSection();
            }
        }

        /// <summary>
        /// Matches EvvotiaCode ignoring case; only hits are cached, so a missing code is searched
        /// again on each call. A null code throws from the cache.
        /// </summary>
        public Model.Country GetCountry(string evvotiaCountryCode)
        {
            Model.Country country = null;
            if (!_countryCache.TryGetValue(evvotiaCountryCode, out country))
            {

                foreach (CountryConfigurationElement item in _configSection.Countries)
                {
                    if (item.EvvotiaCode.Equals(evvotiaCountryCode, StringComparison.OrdinalIgnoreCase))
                    {
                        country = new Model.Country()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            EvvotiaCode = item.EvvotiaCode,
                            IsoCode = item.IsoCode,
                            MultiCountry = item.MultiCountry
                        };

                        // If another thread cached this code first, its entry is kept, and this
                        // call still returns its own newly built copy.
                        _countryCache.TryAdd(evvotiaCountryCode, country);
                        break;
                    }
                }

            }


            return country;
        }
    }
}
