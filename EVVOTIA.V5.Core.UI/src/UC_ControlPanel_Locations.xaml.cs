/*
 * Code-behind for a locations panel that only builds the controls its XAML declares.
 */
namespace EVVOTIA.V5.Core.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UC_ControlPanel_Locations.xaml
    /// </summary>
    public partial class UC_ControlPanel_Locations : UserControl
    {
        public UC_ControlPanel_Locations()
        {
            this.InitializeComponent();
        }
    }
}
