/*
 * Sorts grid values as strings in the direction Syncfusion sets through ISortDirection, flipping
 * the sign of the result for descending order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Syncfusion.Windows.Data;

namespace EVVOTIA.V5.DataUpdate.UI.Helper
{
    public class GridDataComparer : IComparer<object>, ISortDirection
    {
        #region Private Field
        private ListSortDirection _sortDirection;
        #endregion

        #region Public Field

        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                _sortDirection = value;
            }
        }

        #endregion

        #region IComparer Members

        public int Compare(object x, object y)
        {
            string strValue1 = x as string;
            string strValue2 = y as string;
            // Values that are not strings become null, which string.Compare orders before any
            // string. Example: "apple" against "banana" compares below zero, giving -1 ascending
            // and 1 descending.
            if (string.Compare(strValue1, strValue2) > 0)
            {
                return SortDirection == ListSortDirection.Ascending ? 1 : -1;
            }
            else
            {
                return SortDirection == ListSortDirection.Ascending ? -1 : 1;
            }
        }

        #endregion
    }
}
