/*
 * Turns bound values into display text or flags for WPF bindings, with localized strings taken
 * from LanguageManager. The enum converter supports two-way selection against a converter
 * parameter. The operator converter combines an operator and a negation flag from two bindings
 * into one label. The extension gives a localized label for a version availability.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class EnumToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Yields true only when the bound value equals the converter parameter, so several
        /// controls bound to one enum property with different parameters are selected one at a
        /// time.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the parameter when the control turns on; when it turns off,
            // Binding.DoNothing leaves the source untouched, so clearing one option does not
            // overwrite the value chosen through another.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }

    public class OperatorTypeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Shared instance that bindings can reference instead of creating their own converter.
        /// </summary>
        public static OperatorTypeConverter Instance = new OperatorTypeConverter();

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = string.Empty;
            // Expects exactly two values, an OperatorType followed by a bool negation flag; any
            // other input, including values not yet resolved, gives an empty string rather than an
            // exception.
            if (value == null || value.Count() != 2 || !(value[0] is OperatorType) || !(value[1] is bool))
                return result;

            // When the flag is true the negated form is shown, e.g. Equals becomes "<>" instead of
            // the localized equal-to text; symbol operators return literal strings while word
            // operators go through LanguageManager.
            if ((bool)value[1])
            {
                switch ((OperatorType)value[0])
                {
                    case OperatorType.Between:
                        result = LanguageManager.GetLanguageString("KeyIsnotbetween");
                        break;
                    case OperatorType.Equals:
                        result = "<>";
                        break;
                    case OperatorType.Greater_Than_Equal_To:
                        result = "<=";
                        break;
                    case OperatorType.In:
                        result = LanguageManager.GetLanguageString("KeyIsnotin");
                        break;
                    case OperatorType.Less_than_Equal_To:
                        result = ">=";
                        break;
                    case OperatorType.Like:
                        result = LanguageManager.GetLanguageString("KeyDoesnotmatch");
                        break;
                    // Operators not listed here fall back to a localized unknown label rather than
                    // empty text.
                    default:
                        result = LanguageManager.GetLanguageString("KeyNotUnknown");
                        break;
                }
            }
            else
            {
                switch ((OperatorType)value[0])
                {
                    case OperatorType.Between:
                        result = LanguageManager.GetLanguageString("KeyBetween_2");
                        break;
                    case OperatorType.Equals:
                        result = LanguageManager.GetLanguageString("KeyEqualTo");
                        break;
                    case OperatorType.Greater_Than_Equal_To:
                        result = ">";
                        break;
                    case OperatorType.In:
                        result = LanguageManager.GetLanguageString("KeyIsin");
                        break;
                    case OperatorType.Less_than_Equal_To:
                        result = "<";
                        break;
                    case OperatorType.Like:
                        result = LanguageManager.GetLanguageString("KeyMatches");
                        break;
                    default:
                        result = LanguageManager.GetLanguageString("KeyUnknown");
                        break;
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal static class Extensions
    {
        /// <summary>
        /// Maps each listed availability to its localized label; any value outside the listed cases
        /// gives an empty string.
        /// </summary>
        public static String Translate(this VersionAvailability availability)
        {
            switch (availability)
            {
                case VersionAvailability.Unknown:
                    return LanguageManager.GetLanguageString("KeyUnknown");
                case VersionAvailability.Advance:
                    return LanguageManager.GetLanguageString("KeyAdvance");
                case VersionAvailability.CurrentOrChoose:
                    return LanguageManager.GetLanguageString("KeyChooseCurrent");
                case VersionAvailability.Outgoing:
                    return LanguageManager.GetLanguageString("KeyOutGoing");
                case VersionAvailability.UserDefined:
                    return LanguageManager.GetLanguageString("KeyUserDefined_2");
                default:
                    return String.Empty;
            }
        }
    }
}
