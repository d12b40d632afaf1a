using EVVOTIA.V5.Shared.UI.Languages;
using System;
using System.Windows;
using System.Windows.Interop;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for BMWFVAA.xaml
    /// </summary>
    public partial class BMWFVAA : Window
    {
        //Initializes component and adds events for loading page
        public BMWFVAA()
        {
            this.InitializeComponent();
            // Loaded fires after the native window exists, so the handle is non-zero there even if
            // DataContext was set earlier.
            Loaded += new RoutedEventHandler(View_Loaded);
            // A DataContext set or replaced after load gets the handle here;
            // OnWindowHandleAvailable may therefore run more than once.
            DataContextChanged += new DependencyPropertyChangedEventHandler(View_DataContextChanged);
        }

        //Call GiveWindowHandleToViewModel() to provide the window handle to modules
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            GiveWindowHandleToViewModel();

            // Selects the value set the report procedure marked.
            BMWFVAAViewModel vm = DataContext as BMWFVAAViewModel;
            if (vm != null)
                vm.OnLoadCommand.Execute(null);
        }
        //Call GiveWindowHandleToViewModel() to provide the window handle to modules
        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            GiveWindowHandleToViewModel();
        }
        //Gets the windows handle and gives to view model
        private void GiveWindowHandleToViewModel()
        {
            BMWFVAAViewModel vm = DataContext as BMWFVAAViewModel;

            // Does nothing until the DataContext is a BMWFVAAViewModel.
            if (vm == null) return;

            IntPtr hWnd = GetWindowHandle();

            // Before the window is shown no native handle exists; skipping here leaves the Loaded
            // call to deliver it.
            if (hWnd == IntPtr.Zero) return;

            vm.OnWindowHandleAvailable(hWnd);
        }

        //Gets the window current handle
        private IntPtr GetWindowHandle()
        {
            Window win = System.Windows.Window.GetWindow(this);

            // GetWindow returns null while this element is not attached to a window.
            if (win == null) return IntPtr.Zero;

            return new WindowInteropHelper(win).Handle;
        }
    }
}
