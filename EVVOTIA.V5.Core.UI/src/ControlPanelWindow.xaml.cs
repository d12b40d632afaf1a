/*
 * A window whose constructor only builds its content from the paired XAML markup.
 */
namespace EVVOTIA.V5.Core.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using EVVOTIA.V5.Shared.UI.BaseVM;

    /// <summary>
    /// Interaction logic for ControlPanelWindow.xaml
    /// </summary>
    public partial class ControlPanelWindow : Window
    {
        public ControlPanelWindow()
        {
            // Skipping this leaves the window empty.
            this.InitializeComponent();
        }
    }
}
