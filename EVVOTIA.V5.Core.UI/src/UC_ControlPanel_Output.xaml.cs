using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_Output.xaml
    /// </summary>
    public partial class UC_ControlPanel_Output : UserControl
    {
        public UC_ControlPanel_Output()
        {
            // Named controls such as the separator text boxes exist only after this call, so wire
            // handlers afterwards.
            InitializeComponent();
        }
    }
}
