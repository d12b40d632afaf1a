// Stands in for Excel's Range (Microsoft.Office.Interop.Excel, Excel is not served): a block of a
// worksheet's cells. Cells[row, column] counts from the block's first cell, from 1; Rows.Count is
// the number of rows; Value2 is the value of the block's first cell (null when it holds none), and
// setting it writes that cell.
namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _row, _column, _rows, _columns;
        private readonly bool _byRows;

        internal Range(Worksheet sheet, int row, int column, int rows, int columns, bool byRows = false)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
            _rows = rows;
            _columns = columns;
            _byRows = byRows;
        }

        public Range Cells => new Range(_sheet, _row, _column, _rows, _columns);

        public Range Rows => new Range(_sheet, _row, _column, _rows, _columns, true);

        public Range this[int row, int column] => new Range(_sheet, _row + row - 1, _column + column - 1, 1, 1);

        /// <summary>Rows in a Rows range, else cells.</summary>
        public int Count => _byRows ? _rows : _rows * _columns;

        public object Value2
        {
            get => _sheet.GetValue(_row, _column);
            set => _sheet.SetValue(_row, _column, value);
        }
    }
}
