/*
 * Defines a WPF window whose constructor only loads its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Custom.UI
{
    /// <summary>
    /// Interaction logic for BMWFSVAAEditDiscountIncentives.xaml
    /// </summary>
    public partial class BMWFSVAAEditDiscountIncentives : System.Windows.Window
    {
        public BMWFSVAAEditDiscountIncentives()
        {
            // Builds the controls declared in the XAML; without this call the window shows none of
            // them.
            InitializeComponent();
        }
    }
}
