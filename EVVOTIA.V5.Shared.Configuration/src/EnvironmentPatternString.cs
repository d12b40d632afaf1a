/*
 * A log4net PatternString that expands environment variables such as %TEMP% before log4net parses
 * the pattern; configuration values convert to it through its type converter.
 */
using System;
using log4net.Util;
using log4net.Util.TypeConverters;

namespace EVVOTIA.V5.Shared.Configuration
{
    [TypeConverter(typeof(EnvironmentPatternStringConverter))]
    public class EnvironmentPatternString : PatternString
    {
        public EnvironmentPatternString()
        {
        }

        public EnvironmentPatternString(string pattern)
            : base(Environment.ExpandEnvironmentVariables(pattern))
        {
        }
    }
}
