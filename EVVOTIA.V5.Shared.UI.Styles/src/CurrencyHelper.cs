using System;
using System.Globalization;
using System.Linq;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// Currency symbols by ISO currency code.
    /// </summary>
    public static class CurrencyHelper
    {
        /// <summary>
        /// The symbol of the currency (e.g. "£" for "GBP") from the region that uses it; the code
        /// itself when no region does.
        /// </summary>
        public static string GetSymbol(string isoCurrencyCode)
        {
            var region = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture => new RegionInfo(culture.Name))
                .FirstOrDefault(r => string.Equals(r.ISOCurrencySymbol, isoCurrencyCode, StringComparison.OrdinalIgnoreCase));
            return region?.CurrencySymbol ?? isoCurrencyCode;
        }
    }
}
