using System;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;

namespace EVVOTIA.V5.Core.UI.ExcelHelper
{
    /// <summary>
    /// Excel's window for the add-in once a dialog has done its work.
    /// </summary>
    public static class ExcelUtils
    {
        /// <summary>
        /// Brings Excel's main window to the front; an application without a window is left alone.
        /// </summary>
        public static void SetFocus(Microsoft.Office.Interop.Excel.Application application)
        {
            if (application != null && application.Hwnd != 0)
            {
                Win32.SetForegroundWindow(new IntPtr(application.Hwnd));
            }
        }
    }
}
