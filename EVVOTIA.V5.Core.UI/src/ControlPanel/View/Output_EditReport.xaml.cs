/*
 * Code-behind for a WPF window whose only logic is loading its XAML-declared layout.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model;
using EVVOTIA.V5.V5Monitor.Shared;
using System.Windows;

namespace EVVOTIA.V5.Core.UI.ControlPanel.View
{
    /// <summary>
    /// Interaction logic for Output_EditReport.xaml
    /// </summary>
    public partial class Output_EditReport : Window
    {         

        #region Constructor

        public Output_EditReport()
        {
            // Creates the XAML-declared controls; named elements stay null until this returns.
            InitializeComponent();
        }               

        #endregion Constructor        
    }
}
