/*
 * Plain data holders for the gap chart grid: a column header with a schema id, short and long
 * labels, a value-type code and a sort direction; a key/value string pair; and a row whose values
 * sit in a dictionary next to the row's position.
 */
using System;
using System.Collections.Generic;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using Syncfusion.Windows.Shared;
using EVVOTIA.V5.Custom.UI.EvvotiaDataBase.Entities;

namespace EVVOTIA.V5.Custom.UI
{
    public class MelvirixGapChartVehicleHeader
    {
        public Int64 lSchemaID { get; set; }
        public string sAbbrHeader { get; set; }
        public string sFullHeader { get; set; }
        public Int64 iDBIType { get; set; }   // 1 = int, 2=float, 3=string
        public SortDirection eSortDirection { get; set; }

        public MelvirixGapChartVehicleHeader(Int64 id, string Abbr, string Full, Int64 enumType, SortDirection sortDirection)
        {
            lSchemaID = id;
            sAbbrHeader = Abbr;
            sFullHeader = Full;
            iDBIType = enumType;
            eSortDirection = sortDirection;
        }
    }

    public class MelvirixGapChartVehicleDataPair
    {
        public string KeyName { get; set; }
        public string Value { get; set; }

        public MelvirixGapChartVehicleDataPair(string name, string value)
        {
            KeyName = name;
            Value = value;
        }
    }

    public class MelvirixGapChartVehicleData
    {
        /// <summary>
        /// Keyed by a header's lSchemaID as text, holding whatever value the view model stored for
        /// that column.
        /// </summary>
        public Dictionary<string, object> Data { get; set; }
        /// <summary>
        /// Position of the matching entry in the view model's Vehicles array.
        /// </summary>
        public int iIndex { get; set; }

        public MelvirixGapChartVehicleData(int index)
        {
            Data = new Dictionary<string, object>();
            iIndex = index;
        }
    }

}
