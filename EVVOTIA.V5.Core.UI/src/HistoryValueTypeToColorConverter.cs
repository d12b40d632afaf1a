/*
 * Chooses a brush for a HistoryValueType, reading each colour from the user settings and falling
 * back to a fixed default brush. Convert picks a settings key from the value, and
 * GetColourFromSettings creates a new settings provider and reads that key on every call.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.Settings;
using log4net;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;

namespace EVVOTIA.V5.Core.UI
{
    [ValueConversion(typeof(HistoryValueType), typeof(Brush))]
    class HistoryValueTypeToColorConverter : IValueConverter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // Singleton
        public static HistoryValueTypeToColorConverter Instance = new HistoryValueTypeToColorConverter();

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value != null && value is HistoryValueType)
            {
                var valueTyped = ((HistoryValueType)value);

                // Unknown shares the Real colour; any value not named in these branches falls to
                // the Combined key, with red as its default.
                if (valueTyped == HistoryValueType.Real || valueTyped == HistoryValueType.Unknown)
                {
                    return GetColourFromSettings("Real", Brushes.Black);
                }
                else if (valueTyped == HistoryValueType.Forecasted)
                {
                    return GetColourFromSettings("Forecasted", Brushes.Blue);
                }
                else if (valueTyped == HistoryValueType.Estimated)
                {
                    return GetColourFromSettings("Estimated", Brushes.Green);
                }
                else
                {
                    return GetColourFromSettings("Combined", Brushes.Red);
                }

            }

            // Input that is not a HistoryValueType, including null, is returned unchanged.
            return value;
        }


        private SolidColorBrush GetColourFromSettings(string type, SolidColorBrush defaultColour)
        {
            try
            {

                IJATOSettingsProvider settings = new EVVOTIASettingsProvider();
                // The setting holds three space-separated byte values and is split into at most
                // three parts. "0 128 255" gives RGB(0, 128, 255), while "1 2 3 4" leaves "3 4" as
                // the third part, which fails to parse.
                string[] vals = settings.Query<string>(SourceSettings.User, "Query", type, "").Split(new[] { ' ' }, 3);
                return new SolidColorBrush(Color.FromRgb(byte.Parse(vals[0]), byte.Parse(vals[1]), byte.Parse(vals[2])));
            }
            catch (Exception ex)
            {
                // An empty setting, fewer than three numbers, or a number above 255 throws and
                // ends here with the default brush.
                Log.Error("Failed to get colour settings from ini. Use default.", ex);
                return defaultColour;
            }

        }


        public object ConvertBack(object value, System.Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
