/*
 * Maps between a bound value and a radio button's checked state, using the converter parameter as
 * the value that button stands for.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EVVOTIA.V5.Core.UI
{
    public class RadioButtonCheckedConverter : IValueConverter
    {
        #region Interface Implementation
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked when the bound value equals the parameter; Equals is called on the bound
            // value, so a null value throws.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a check writes the parameter back; unchecking returns Binding.DoNothing so the
            // source keeps the value set by the newly checked sibling.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
        #endregion
    }
}
