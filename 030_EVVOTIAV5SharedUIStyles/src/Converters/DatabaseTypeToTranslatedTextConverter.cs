using System;
using System.Globalization;
using System.Windows.Data;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Shared.UI.Styles
{
    /// <summary>
    /// The text of a database type (its name, e.g. "Cars_Current"): the language's text of that
    /// key, else the name with spaces for underscores ("Cars Current").
    /// </summary>
    public class DatabaseTypeToTranslatedTextConverter : IValueConverter
    {
        public static string Translate(string databaseType)
        {
            return databaseType == null ? null : LanguageManager.GetLanguageString(databaseType).Replace('_', ' ');
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Translate(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
