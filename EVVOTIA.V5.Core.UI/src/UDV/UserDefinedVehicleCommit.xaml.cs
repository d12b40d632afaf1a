/*
 * WPF window whose code only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI.UDV
{
    public partial class UserDefinedVehicleCommit : Window
    {
        public UserDefinedVehicleCommit()
        {
            // Builds the controls from the XAML; without it the window stays empty.
            InitializeComponent();
        }
    }
}
