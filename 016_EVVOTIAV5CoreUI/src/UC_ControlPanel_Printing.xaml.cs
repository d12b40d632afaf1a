using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_Printing.xaml
    /// </summary>
    public partial class UC_ControlPanel_Printing : UserControl
    {
        public UC_ControlPanel_Printing()
        {
            // Builds the header and footer boxes; this page holds no logic beyond laying out its
            // controls.
            this.InitializeComponent();
        }
    }
}
