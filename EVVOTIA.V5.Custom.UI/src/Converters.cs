using System;
using System.Globalization;
using System.Windows.Data;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Checks a radio button when the bound value equals the ConverterParameter (compared as
    /// text), and sets the value to the parameter when the button is checked: one radio button
    /// per value of an enum, a number or a flag ("True"/"False").
    /// </summary>
    public class ValueEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool) || !(bool)value)
                return Binding.DoNothing;
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            return type.IsEnum ? Enum.Parse(type, parameter.ToString()) : System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Hands a command its bound values as one array (the entry and the window of the
    /// translation tabs' delete command).
    /// </summary>
    public class ArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
