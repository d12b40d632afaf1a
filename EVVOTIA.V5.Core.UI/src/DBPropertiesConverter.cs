/*
 * Packs nine bound values into one object array so a single parameter can carry a database path, a
 * password and seven flags; ConvertBack throws, so the binding works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EVVOTIA.V5.Core.UI
{
    public class DBPropertiesConverter : IMultiValueConverter
    {
        #region Interface Implemetation
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each slot is cast to its expected type in input order, so fewer than nine values, or
            // a null or wrongly typed entry in a bool slot, throws instead of converting.
            return  new object[] { (string)values[0]/*chooseDBpath*/, (string)values[1]/*pswd*/, (bool)values[2] /*Encrypted*/, (bool)values[3] /*isNovaChipSelectable*/, 
                                    (bool)values[4] /*NovaChip*/, (bool)values[5] /*V5CoreData*/,(bool)values[6] /*NovaChipAndV5CoreData*/, (bool)values[7] /*Engine*/, (bool)values[8] /*Full*/};
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
        
    }
}
