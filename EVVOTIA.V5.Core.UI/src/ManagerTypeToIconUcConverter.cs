/*
 * Gives a new icon object for each known ManagerType value in a WPF binding, used through the
 * shared Instance field; converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI
{
    [ValueConversion(typeof(ManagerType), typeof(System.Windows.Controls.UserControl))]
    public class ManagerTypeToIconUcConverter : IValueConverter
    {
        // Singleton
        public static ManagerTypeToIconUcConverter Instance = new ManagerTypeToIconUcConverter();

        public object Convert(object value, System.Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value-manager, currency-manager and segment-manager cases each build a fresh
            // icon on every call. Any other ManagerType, a value of a different type, or null is
            // returned unchanged, so the target receives the raw value instead of an icon.
            if (value != null && value is ManagerType)
            {
                switch ((ManagerType)value)
                {
                    case ManagerType.ValueManager:
                        return new Icon_QC_ValueManager();
                    case ManagerType.CurrencyManager:
                        return new Icon_QC_CurrencyMgr();
                    case ManagerType.SegmentManager:
                        return new Icon_QC_SegmentMgr();
                }
                return value;
            }
            return value;
        }

        public object ConvertBack(object value, System.Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
