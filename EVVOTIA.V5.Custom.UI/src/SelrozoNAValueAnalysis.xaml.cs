/*
 * Code-behind for a WPF window that passes its native window handle to its
 * SelrozoNAValueAnalysisViewModel and then runs the view model's load command. The handle is
 * offered again whenever the data context changes.
 */
using System;

using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for SelrozoNAValueAnalysis.xaml
    /// </summary>
    public partial class SelrozoNAValueAnalysis : System.Windows.Window
    {
        public SelrozoNAValueAnalysis()
        {
            InitializeComponent();
            Loaded += View_Loaded;
            // The data context may be set before or after loading, so both events try the handoff;
            // each attempt returns early if the view model or the handle is missing.
            DataContextChanged += View_DataContextChanged;
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle is handed over first, so the view model already has it when OnLoadCommand
            // runs.
            GiveWindowHandleToViewModel();

            // Selects the value set the report procedure marked.
            var vm = DataContext as SelrozoNAValueAnalysisViewModel;
            if (vm != null)
                vm.OnLoadCommand.Execute(null);
        }

        void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            GiveWindowHandleToViewModel();
        }

        void GiveWindowHandleToViewModel()
        {
            var vm = DataContext as SelrozoNAValueAnalysisViewModel;
            // Until a SelrozoNAValueAnalysisViewModel is set as DataContext there is nobody to
            // hand the handle to.
            if (vm == null) return;

            var hwnd = GetWindowHandle();
            if (hwnd == IntPtr.Zero) return;

            vm.OnWindowHandleAvailable(hwnd);
        }

        IntPtr GetWindowHandle()
        {
            // For a Window, GetWindow returns the window itself; null only occurs when the element
            // is not in a window.
            var parentWindow = System.Windows.Window.GetWindow(this);
            if (parentWindow == null) return IntPtr.Zero;

            // Handle stays IntPtr.Zero until the native window exists, which is why the caller
            // checks for zero.
            return new WindowInteropHelper(parentWindow).Handle;
        }
    }
}
