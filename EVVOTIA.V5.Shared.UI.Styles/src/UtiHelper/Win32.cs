/*
 * Declares the user32 calls that find a window by class or title, bring it forward and send it a
 * message, and the WM_COPYDATA data layout.
 */
using System;
using System.Runtime.InteropServices;

namespace EVVOTIA.V5.Shared.UI.Styles.UtiHelper
{
    /// <summary>
    /// The Windows calls that find another program's window and send it data (WM_COPYDATA).
    /// </summary>
    public static class Win32
    {
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Sequential layout keeps the fields in declared order so the struct matches the native
        /// layout passed by pointer as lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            /// <summary>
            /// The number of bytes in the block that lpData points to.
            /// </summary>
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
    }
}
