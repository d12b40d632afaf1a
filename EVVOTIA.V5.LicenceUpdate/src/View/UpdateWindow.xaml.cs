using EVVOTIA.V5.LicenceUpdate.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace EVVOTIA.V5.LicenceUpdate.View
{
    /// <summary>
    /// Chooses a licence file, which the view model installs and validates. Its title is the one a
    /// second instance looks for to hand over the file it was started with.
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
            Title = LanguageManager.GetLanguageString("KeyLicenceFileUpdate");
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is LicenceFileUpdateViewModel viewModel)
                {
                    viewModel.OKAction = Close;
                    viewModel.CloseAction = Close;
                }
            };
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// Takes the licence file path a second instance sends (WM_COPYDATA, dwData 2, an ANSI string).
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == Win32.WM_COPYDATA)
            {
                var data = (Win32.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32.COPYDATASTRUCT));
                if (data.dwData == new IntPtr(2) && DataContext is LicenceFileUpdateViewModel viewModel)
                {
                    viewModel.FilePath = Marshal.PtrToStringAnsi(data.lpData);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
    }
}
