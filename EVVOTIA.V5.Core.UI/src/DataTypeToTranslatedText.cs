/*
 * Turns a DataType value into display text for WPF bindings, using translated labels from
 * LanguageManager and upper-casing them when the converter parameter asks for it. Bindings can
 * share the single static Instance, and conversion works only from source to target because
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EVVOTIA.V5.Shared.UI.Languages;
using DataType = EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel.DataType;

namespace EVVOTIA.V5.Core.UI
{
    [ValueConversion(typeof(DataType), typeof(string))]
    public class DataTypeToTranslatedText : IValueConverter
    {
        // Singleton
        public static DataTypeToTranslatedText Instance = new DataTypeToTranslatedText();

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Specs and Volumes get translated labels. Other DataType values show their enum name.
            if (value != null && value is DataType)
            {
                string result = value.ToString();
                switch ((DataType)value)
                {
                    case DataType.Specs:
                        result = LanguageManager.GetLanguageString("KeySpecifications");
                        break;
                    case DataType.Volumes:
                        // The Volumes label is always upper-cased, even without the ToUpper
                        // parameter.
                        result = LanguageManager.GetLanguageString("KeyVolumes").ToUpper();
                        break;
                    default:
                        result = value.ToString();
                        break;
                }

                // Passing the string "ToUpper" as ConverterParameter upper-cases every label, not
                // only Volumes.
                if (parameter != null && parameter is string && parameter.ToString() == "ToUpper")
                {
                    // The parameter match is exact and case-sensitive, so "toupper" has no effect;
                    // ToUpper here uses the current thread culture, not the culture argument.
                    return result.ToUpper();
                }
                else
                {
                    return result;
                }
                
            }

            // Null and any non-DataType value pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, System.Type targetType,
            object parameter, CultureInfo culture)
        {
            // A TwoWay binding that writes back through this converter fails with this exception.
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
