/*
 * Constructs a WPF user control whose content comes entirely from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_SelectionHeader.xaml
    /// </summary>
    public partial class UC_ControlPanel_SelectionHeader : UserControl
    {
        public UC_ControlPanel_SelectionHeader()
        {
            // Builds the element tree from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
