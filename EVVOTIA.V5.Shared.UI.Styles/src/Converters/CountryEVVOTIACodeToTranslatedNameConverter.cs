using EVVOTIA.V5.Shared.Configuration;
using EVVOTIA.V5.Shared.Configuration.System.Country;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The name of a country from its EVVOTIA code, as the system configuration's countries give
    /// it; the code itself for a country it does not list, or without a system configuration.
    /// </summary>
    public static class CountryEVVOTIACodeToTranslatedNameConverter
    {
        private static CountryManager _countries;

        public static string Translate(string evvotiaCode)
        {
            if (string.IsNullOrEmpty(evvotiaCode) || ConfigurationSystem.GetSystemConfiguration() == null)
            {
                return evvotiaCode;
            }
            var country = (_countries ?? (_countries = new CountryManager())).GetCountry(evvotiaCode);
            return country?.Name ?? evvotiaCode;
        }
    }
}
