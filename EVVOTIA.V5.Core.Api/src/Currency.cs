using Evvotia_V5_Core_Api = EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    /// <summary>
    /// Class containing info about a single currency
    /// </summary>
    public class Currency : Evvotia_V5_Core_Api.ICurrency
    {
        public Currency(string code, string name)
        {
            Code = code;
            Name = name;
        }

        /// <summary>
        /// Currency (3 character value, e.g. XEU for Euros, GBP for Pound Sterling)
        /// </summary>
        public string Code { get; internal set; }

        /// <summary>
        /// Human readable name for the currency. E.g. GBP is described as Pound Sterling
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Is the currency the default currency
        /// </summary>
        public bool IsDefaultCurrency
        {
            get
            {
                // Only the code "NTV" counts as the default. Any other code, including null, does
                // not.
                return Code == "NTV"; // native currency
            }
        }
    }
}
