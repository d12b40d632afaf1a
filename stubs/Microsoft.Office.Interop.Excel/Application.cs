// Stands in for Excel's Application (Microsoft.Office.Interop.Excel; Excel is a host program, not
// served): a plain Excel kept in memory, with the members the add-in and its dialogs call. It has
// workbooks of worksheets whose cells hold values (see Workbooks.cs and Range.cs). It has no
// window (Hwnd is 0, no owner) and no add-in macros: Run records each call in MacroCalls and
// returns null. Workbooks.Open reads a plain text file, not an Excel file: each line is a row of
// the first worksheet, its cells separated by tabs, or by commas in a line without a tab (no
// quoting); empty cells hold no value. So the control panel's CURRENCY.XLS is such a text file here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public int Hwnd => 0;

        /// <summary>Excel 2016 and later.</summary>
        public string Version => "16.0";

        public bool DisplayAlerts { get; set; } = true;

        public bool ScreenUpdating { get; set; } = true;

        public object StatusBar { get; set; }

        public Workbooks Workbooks { get; }

        public Window ActiveWindow => Workbooks.Active?.Window;

        public Worksheet ActiveSheet => Workbooks.Active?.ActiveSheet;

        public Sheets Sheets => Workbooks.Active?.Worksheets;

        /// <summary>The macros run, in order, each with its arguments less the omitted ones at the end.</summary>
        public List<MacroCall> MacroCalls { get; } = new List<MacroCall>();

        public object Run(string macro, params object[] args)
        {
            var given = args.Reverse().SkipWhile(a => a is Missing).Reverse().ToArray();
            MacroCalls.Add(new MacroCall { Macro = macro, Arguments = given });
            return null;
        }

        public void SendKeys(string keys, bool wait)
        {
        }
    }

    public class MacroCall
    {
        public string Macro;
        public object[] Arguments;
    }

    public class Window
    {
        private readonly Workbook _workbook;

        internal Window(Workbook workbook)
        {
            _workbook = workbook;
        }

        public string Caption => _workbook.Name;

        public bool DisplayOutline { get; set; } = true;
    }
}
