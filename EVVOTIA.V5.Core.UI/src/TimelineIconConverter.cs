/*
 * Picks a timeline icon by testing which step view model type the bound value is, returning a new
 * icon for steps one to six; converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI
{
    public class TimelineIconConverter: IValueConverter
    {
        // Singleton
        public static TimelineIconConverter Instance = new TimelineIconConverter();

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {

            // The checks run in this order and the first match wins, so a view model that derives
            // from one of the listed types gets the icon of the earliest matching check.
            if (value is SelectDataTypeViewModel)
            {
                return new Icon_QC_Timeline_Step1();
                
            }
            if (value is SelectDbTypeViewModel)
            {
                return new Icon_QC_Timeline_Step2();

            }
            if (value is SelectCountryAndSubjectGroupViewModel)
            {
                return new Icon_QC_Timeline_Step3();

            }
            if (value is SelectQueryTypeViewModel)
            {
                return new Icon_QC_Timeline_Step4();

            }
            if (value is ChooseVehicleViewModel)
            {
                return new Icon_QC_Timeline_Step5();

            }
            if (value is QueryByConditionViewModel)
            {
                return new Icon_QC_Timeline_Step6();

            }
            // Null or any other object yields null, not the input value, unlike the enum-based
            // icon converters.
            return null;
        }

        public object ConvertBack(object value, System.Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }

}
