/*
 * WPF binding helpers. A multi-value converter forces an enabled state when a first flag is set, a
 * converter shows a seconds count as a clock-style time, and a slider carries an extra string
 * property. Both converters work one way only, and their ConvertBack methods throw.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;

namespace EVVOTIA.V5.Core.UI
{
    public class MultiConverter : IMultiValueConverter
    {

        /// <summary>
        /// Both values must be boxed bools, or the casts throw, for example while a binding is
        /// still unset. The result is true if the first is true, otherwise the second.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool objDemo = (bool)values[0];
            bool objEnabled = (bool)values[1];

            return (objDemo) ? true : objEnabled;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TimeConverter : IValueConverter
    {
        /// <summary>
        /// Expects a boxed double. Convert.ToInt32 rounds to the nearest whole number, ties to
        /// even, so 3725.4 becomes 3725 and shows "01:02:05". The hh part holds only the hours
        /// within a day, so 90000 seconds shows "01:00:00".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string SecondValue = string.Empty;
            int sec = System.Convert.ToInt32((double)value);

            var ts = new TimeSpan(0, 0, sec);
            SecondValue = ts.ToString(@"hh\:mm\:ss");

            return SecondValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class CustomSlider : Slider
    {
        public string CustomObject
        {
            get
            {
                return (string)GetValue(CustomObjectProperty);
            }
            set
            {
                SetValue(CustomObjectProperty, value);
            }
        }

        /// <summary>
        /// Registered with a null default, so CustomObject reads null until set.
        /// </summary>
        public static readonly DependencyProperty CustomObjectProperty = DependencyProperty.Register("CustomObject",
                                            typeof(string), typeof(CustomSlider),
                               new FrameworkPropertyMetadata(null));



    }
}
