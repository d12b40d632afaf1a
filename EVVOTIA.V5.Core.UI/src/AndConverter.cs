using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Linq;
namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Multi-binding converter that is true only when every bound value converts to true.
    /// </summary>
    public class AndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // if any of the values is "unset" then don't evaluate anything
            // this protects against early bogus evaluation (i.e. using a value before it really
            // is available).
            if (values.Any((v) => object.ReferenceEquals(v, DependencyProperty.UnsetValue)))
                return DependencyProperty.UnsetValue;

            // Each value goes through Convert.ToBoolean, so strings such as "True" and numbers
            // count too, and an empty value array gives true.
            return values.All(System.Convert.ToBoolean);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
                                    object parameter, CultureInfo culture)
        {
            // Binding is one-way only.
            throw new NotSupportedException();
        }
    }

}
