using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_Price.xaml
    /// </summary>
    public partial class UC_ControlPanel_Price : UserControl
    {
        public UC_ControlPanel_Price()
        {
            // Creates SegmentsGrid and the move buttons; any code that reorders grid rows must run
            // after this call.
            this.InitializeComponent();
        }
    }
}
