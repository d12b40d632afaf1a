// Stands in for Excel's Workbooks, Workbook, Sheets and Worksheet (Microsoft.Office.Interop.Excel,
// Excel is not served): workbooks kept in memory. Add makes "BookN" with one empty worksheet; Open
// reads a plain text file into the first worksheet (a row a line, cells separated by tabs, else
// commas), as Application.cs says. Close saves nothing. Collections count from 1, as in Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetType
    {
        xlWorksheet
    }

    public class Workbooks
    {
        private readonly List<Workbook> _workbooks = new List<Workbook>();
        private int _added;

        internal Workbook Active { get; set; }

        public int Count => _workbooks.Count;

        public Workbook Add()
        {
            var workbook = new Workbook(this, "Book" + ++_added);
            workbook.Worksheets.Add();
            return AddActive(workbook);
        }

        /// <summary>Reads the file as text; the other arguments of Excel's Open are ignored.</summary>
        public Workbook Open(string filename, params object[] options)
        {
            var lines = File.ReadAllLines(filename);
            var workbook = new Workbook(this, Path.GetFileName(filename));
            var sheet = workbook.Worksheets.Add();
            for (int row = 1; row <= lines.Length; row++)
            {
                var line = lines[row - 1];
                var cells = line.Split(line.Contains("\t") ? '\t' : ',');
                for (int column = 1; column <= cells.Length; column++)
                    if (cells[column - 1].Length > 0)
                        sheet.SetValue(row, column, cells[column - 1]);
            }
            return AddActive(workbook);
        }

        private Workbook AddActive(Workbook workbook)
        {
            _workbooks.Add(workbook);
            Active = workbook;
            return workbook;
        }

        internal void Remove(Workbook workbook)
        {
            _workbooks.Remove(workbook);
            if (Active == workbook)
                Active = _workbooks.Count > 0 ? _workbooks[_workbooks.Count - 1] : null;
        }
    }

    public class Workbook
    {
        private readonly Workbooks _workbooks;

        internal Workbook(Workbooks workbooks, string name)
        {
            _workbooks = workbooks;
            Name = name;
            Window = new Window(this);
            Worksheets = new Sheets(this);
        }

        internal string Name { get; }

        internal Window Window { get; }

        internal Worksheet ActiveSheet { get; set; }

        internal Workbooks Parent => _workbooks;

        public Sheets Worksheets { get; }

        /// <summary>Closes the workbook without saving; Excel's options (save changes, file name, routing) are ignored.</summary>
        public void Close(params object[] options)
        {
            _workbooks.Remove(this);
        }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _sheets.Count;

        public Worksheet this[int index] => _sheets[index - 1];

        internal Worksheet Add()
        {
            var sheet = new Worksheet(_workbook);
            _sheets.Add(sheet);
            if (_workbook.ActiveSheet == null)
                _workbook.ActiveSheet = sheet;
            return sheet;
        }

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;

        private readonly Workbook _workbook;
        private readonly Dictionary<(int Row, int Column), object> _values = new Dictionary<(int, int), object>();

        internal Worksheet(Workbook workbook)
        {
            _workbook = workbook;
        }

        public XlSheetType Type => XlSheetType.xlWorksheet;

        /// <summary>All the sheet's cells, from A1.</summary>
        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns);

        /// <summary>From A1 to the last row and column that hold a value; A1 alone on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                int rows = 1, columns = 1;
                foreach (var cell in _values.Keys)
                {
                    rows = Math.Max(rows, cell.Row);
                    columns = Math.Max(columns, cell.Column);
                }
                return new Range(this, 1, 1, rows, columns);
            }
        }

        public void Activate()
        {
            _workbook.ActiveSheet = this;
            _workbook.Parent.Active = _workbook;
        }

        internal object GetValue(int row, int column)
        {
            _values.TryGetValue((row, column), out var value);
            return value;
        }

        internal void SetValue(int row, int column, object value)
        {
            if (value == null)
                _values.Remove((row, column));
            else
                _values[(row, column)] = value;
        }
    }
}
