/*
 * Lets log4net's type-conversion machinery turn configuration strings into
 * EnvironmentPatternString objects and back. ConvertFrom wraps a string source in a new
 * EnvironmentPatternString, and ConvertTo renders one through its Format method. Any other source,
 * or a target type that string cannot be assigned to, ends in a ConversionNotSupportedException.
 */
using System;
using log4net.Util.TypeConverters;

namespace EVVOTIA.V5.Shared.Configuration
{
    public class EnvironmentPatternStringConverter : IConvertTo, IConvertFrom
    {
        #region IConvertTo Members
        public bool CanConvertTo(Type targetType)
        {
            // Accepts string and any type string can be assigned to, such as object.
            return (typeof(string).IsAssignableFrom(targetType));
        }

        public object ConvertTo(object source, Type targetType)
        {
            EnvironmentPatternString pattern = source as EnvironmentPatternString;
            if (pattern != null && CanConvertTo(targetType))
            {
                return pattern.Format();
            }
            else
            {
                throw ConversionNotSupportedException.Create(targetType, source);
            }
        }
        #endregion

        #region IConvertFrom Members
        public bool CanConvertFrom(Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public object ConvertFrom(object source)
        {
            string pattern = source as string;
            if (pattern != null)
            {
                return new EnvironmentPatternString(pattern);
            }
            else
            {
                throw ConversionNotSupportedException.Create(typeof(EnvironmentPatternString), source);
            }
        }
        #endregion
    }
}
