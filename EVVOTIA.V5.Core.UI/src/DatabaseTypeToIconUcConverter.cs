/*
 * Maps a DatabaseType value to a new icon object for a WPF binding, used through the shared
 * Instance field; ConvertBack always throws, so the binding can only run from source to target.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI {
    [ValueConversion(typeof(DatabaseType), typeof(bool))]
    public class DatabaseTypeToIconUcConverter : IValueConverter
    {
        // Singleton
        public static DatabaseTypeToIconUcConverter Instance = new DatabaseTypeToIconUcConverter();

        /// <summary>
        /// Each of the nine listed database types yields a fresh icon instance on every call. A
        /// DatabaseType value not listed returns null, whereas a value that is not a DatabaseType
        /// at all, including null, is returned as it is.
        /// </summary>
        public object Convert(object value, Type targetType,
                object parameter, CultureInfo culture)
        {
            if (value != null && value is DatabaseType)
            {
                switch ((DatabaseType)value)
                {
                    case DatabaseType.Cars_Current:
                        return new Icon_QC_CurrentCars();
                    case DatabaseType.Cars_Historic:
                        return new Icon_QC_HistoricCars();
                    case DatabaseType.Commercial_Current:
                        return new Icon_QC_CurrentCommercial();
                    case DatabaseType.Commercial_Historic:
                        return new Icon_QC_HistComm();
                    case DatabaseType.CombinedCarsComm:
                        return new Icon_QC_CombinedCarsComm();
                    case DatabaseType.Agriculture:
                        return new Icon_QC_Agriculture();
                    case DatabaseType.Volumes2:
                        return new Icon_QC_Volumes2();
                    case DatabaseType.ModelMix:
                        return new Icon_QC_ModelMix();
                    case DatabaseType.SpecsToModelMix:
                        return new Icon_QC_SpecsToModelMix();
                }
                return null;
            }
            return value;
        }

        /// <summary>
        /// Throws NotSupportedException whenever a binding tries to write a value back to the
        /// source.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType,
                                    object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }

}
