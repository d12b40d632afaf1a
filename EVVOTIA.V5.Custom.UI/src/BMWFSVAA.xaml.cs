using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for BMWFSVAA.xaml
    /// </summary>
    public partial class BMWFSVAA : System.Windows.Window
    {
        public BMWFSVAA()
        {            
            // Static resource keys that can't be resolved make loading fail here.
            InitializeComponent();
        }
    }

}
