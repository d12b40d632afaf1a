/*
 * Maps a QueryType to a newly created icon object for a one-way WPF binding, used through the
 * shared Instance field; ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI
{
    [ValueConversion(typeof(QueryType), typeof(UserControl))]
    public class QueryTypeToIconUcConverter : IValueConverter
    {
        // Singleton
        public static QueryTypeToIconUcConverter Instance = new QueryTypeToIconUcConverter();

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // QueryByCondition and ChooseByMakeModel each get a new icon on every call, so one
            // instance is not shared by two elements. Other QueryType values, other types and null
            // pass through unchanged.
            if (value != null && value is QueryType)
            {
                switch ((QueryType)value)
                {
                    case QueryType.QueryByCondition:
                        return new Icon_QC_QueryByCondition();
                    case QueryType.ChooseByMakeModel:
                        return new Icon_QC_Choose_MakeModel();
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
