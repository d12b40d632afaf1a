using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for ZalvirioVA.xaml
    /// </summary>
    public partial class ZalvirioVA : Window
    {
        /// <summary>
        /// InitializeComponent must run first; the controls named in the XAML are null until it
        /// does.
        /// </summary>
        public ZalvirioVA()
        {
            InitializeComponent();
        }
    }    
}
