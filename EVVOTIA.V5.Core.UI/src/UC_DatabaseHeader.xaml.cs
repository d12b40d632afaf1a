/*
 * A user control whose code only loads the layout from its markup and adds no behaviour.
 */
using EVVOTIA.V5.Shared.UI.Styles;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_DatabaseHeader.xaml
    /// </summary>
    public partial class UC_DatabaseHeader : UserControl
    {
        public UC_DatabaseHeader()
        {
            // Builds the markup's elements; without this call the control stays empty.
            InitializeComponent();
        }

    }
}
