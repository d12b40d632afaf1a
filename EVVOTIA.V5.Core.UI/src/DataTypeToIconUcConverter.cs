/*
 * Turns a DataType value into a freshly created icon object for a WPF binding, used through the
 * shared Instance field; converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using EVVOTIA.V5.Shared.UI.Styles;
using DataType = EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel.DataType;

namespace EVVOTIA.V5.Core.UI {
    [ValueConversion(typeof(DataType), typeof(string))]
    public class DataTypeToIconUcConverter : IValueConverter
    {
        // Singleton
        public static DataTypeToIconUcConverter Instance = new DataTypeToIconUcConverter();

        /// <summary>
        /// Specs and Volumes each get a new icon instance on every call, so no icon object is
        /// shared between bound elements; any other DataType, a value of another type, or null is
        /// returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType,
                object parameter, CultureInfo culture)
        {
            if (value != null && value is DataType)
            {
                switch ((DataType)value)
                {
                    case DataType.Specs:
                        return new Icon_QC_Specifications();
                    case DataType.Volumes:
                        return new Icon_QC_Volumes();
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
