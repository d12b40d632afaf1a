/*
 * Holds the currency choices for pricing and a set of price data types marked as included.
 * SetPriceIncluded edits that set and IsPriceIncluded queries it. GetNativeCurrency builds the
 * currency whose code marks it as the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Evvotia_V5_Core_Api = EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.Api
{
    public class Prices : Evvotia_V5_Core_Api.IPrices
    {
        public IEnumerable<Evvotia_V5_Core_Api.ICurrency> AvailableCurrencies { get; internal set; }

        public Evvotia_V5_Core_Api.ICurrency Currency { get; set; }
        public Evvotia_V5_Core_Api.ICurrency AlternateCurrency { get; set; }

        /// <summary>
        /// Used as a set: SetPriceIncluded never adds a duplicate and never stores All, so
        /// IsPriceIncluded(All) is always false.
        /// </summary>
        private List<Evvotia_V5_Core_Api.PriceDataType> _priceTypes = new List<Evvotia_V5_Core_Api.PriceDataType>();

        public bool IsPriceIncluded(Evvotia_V5_Core_Api.PriceDataType priceType)
        {
            return _priceTypes.Contains(priceType);
        }

        public void SetPriceIncluded(Evvotia_V5_Core_Api.PriceDataType priceType, bool include)
        {
            // All is ignored in both directions: it neither adds every type nor clears the set.
            if (priceType == Evvotia_V5_Core_Api.PriceDataType.All)
            {
                return;
            }

            if (include && !_priceTypes.Contains(priceType))
            {
                _priceTypes.Add(priceType);
            }
            else if (!include)
            {
                // Removing a type that is not present leaves the set unchanged.
                _priceTypes.Remove(priceType);
            }
        }

        public Evvotia_V5_Core_Api.ICurrency GetNativeCurrency()
        {
            // Each call returns a new instance with the NTV code, so its IsDefaultCurrency is
            // true, but two calls never return the same reference.
            return new Currency("NTV", "Original");
        }
    }
}
