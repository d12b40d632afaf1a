using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_Proxy.xaml
    /// </summary>
    public partial class UC_ControlPanel_Proxy : UserControl
    {
        public UC_ControlPanel_Proxy()
        {
            // Creates ProxyPasswordPasswordBox, whose Password property is not a dependency
            // property, so it cannot be data-bound.
            InitializeComponent();
        }
    }
}
