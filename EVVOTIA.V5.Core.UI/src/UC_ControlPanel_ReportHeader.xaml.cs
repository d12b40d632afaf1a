/*
 * Constructs a WPF user control whose content comes entirely from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_ReportHeader.xaml
    /// </summary>
    public partial class UC_ControlPanel_ReportHeader : UserControl
    {
        public UC_ControlPanel_ReportHeader()
        {
            // Builds the element tree from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
