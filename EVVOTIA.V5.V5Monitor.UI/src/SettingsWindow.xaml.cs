using System.Windows;
using EVVOTIA.V5.V5Monitor.UI.ViewModel;

namespace EVVOTIA.V5.V5Monitor.UI
{
    /// <summary>
    /// The V5 Monitor's settings (SettingsViewModel); OK once saved and Cancel close it.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is SettingsViewModel vm)
                {
                    vm.OKAction = Close;
                    vm.CloseAction = Close;
                }
            };
        }
    }
}
