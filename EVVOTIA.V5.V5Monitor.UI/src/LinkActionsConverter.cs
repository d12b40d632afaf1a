using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Xml.Linq;
using EVVOTIA.V5.V5Monitor.Shared.UI.Helper;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// Turns a notice's link actions (the LinkActions element of its status rule) into their texts
    /// in the user's language, one an action.
    /// </summary>
    internal class LinkActionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var actions = value as XElement;
            return actions == null ? null : actions.Elements().Select(LocalisationHelper.GetLocalisedParamValue).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
