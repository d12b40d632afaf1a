using System;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI.UDV
{
    /// <summary>
    /// PrefixedAllowedValueViewModel is used to expose the Prefixed version of the ISchemaElement in order to be used in a combobox
    /// </summary>
    public class PrefixedAllowedValueViewModel : AllowedValueViewModel
    {
        private string _prefix = string.Empty;

        private PrefixedAllowedValueViewModel() { }

        /// <summary>
        /// A description such as "A:B" gives the prefix "A" and the value "B". A description with
        /// no colon keeps its full text as the value and has an empty prefix.
        /// </summary>
        public static PrefixedAllowedValueViewModel Get(IAllowValue allowValue)
        {
            string value = allowValue.Description;
            string prefix = string.Empty;
            if (value.Contains(":"))
            {
                string[] prefixedValue = value.Split(new char[] { ':' });
                // Only the first two segments are used, so for "A:B:C" the value is "B" and "C" is
                // dropped.
                value = prefixedValue[1];
                prefix = prefixedValue[0];
            }

            return new PrefixedAllowedValueViewModel { _allowValue = allowValue, _value = value, _prefix = prefix };
        }

        /// <summary>
        /// Method used to check if the ModelSchemaElement is prefixed with a specified value.
        /// </summary>
        /// <param name="value">The value we want to prefix the Schema Element With</param>
        /// <returns></returns>
        internal bool ValueStartsWith(string value)
        {
            // An entry with no prefix never matches any make, so entries without a colon never
            // appear in a filtered list.
            if (string.IsNullOrEmpty(_prefix)) return false;
            // The comparison is exact and case-sensitive.
            return _prefix.Equals(value);
        }
    }
}
