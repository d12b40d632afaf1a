using EVVOTIA.V5.Core.Api.Interface;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.Utility.Extensions
{
    public static class IValueExtension
    {
        /// <summary>
        /// Checks if the two AllowedValue codes are equal to the AllowedValue description
        /// </summary>
        /// <param name="iValue"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool CodeEquals(this IValue iValue, string code)
        {
            // A value that is unset never matches any code.
            var value = iValue.GetValue();
            if (value == null)
            {
                return false;
            }

            // Matching is by the allowed value's string form and is case-sensitive. The first
            // match wins if there are duplicates.
            var allowedValue = iValue.SchemaElement.AllowValues.Values.FirstOrDefault(v => v.Value.ToString().Equals(code));
            if (allowedValue == null)
            {
                return false;
            }

            return allowedValue.Value.ToString().Equals(value.ToString());
        }

        /// <summary>
        /// Gets the description from the code
        /// </summary>
        /// <param name="iValue"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetAllowedValueFromCode(this IValue iValue, string code)
        {
            // Returns null when no allowed value has this code.
            var allowedValue = iValue.SchemaElement.AllowValues.Values.FirstOrDefault(v => v.Value.ToString().Equals(code));
            if (allowedValue == null)
            {
                return null;
            }

            return allowedValue.Description.ToString();
        }
    }
}
