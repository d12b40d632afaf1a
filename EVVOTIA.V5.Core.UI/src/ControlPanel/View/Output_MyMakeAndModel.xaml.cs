/*
 * Code-behind for a WPF window holding no logic beyond building its XAML-declared layout.
 */
using EVVOTIA.V5.Core.UI.ControlPanel.Model;
using System.Windows;
using System.Windows.Controls; 
 
namespace EVVOTIA.V5.Core.UI.ControlPanel.View
{
    /// <summary>
    /// Interaction logic for Output_MyMakeAndModel.xaml
    /// </summary>
    public partial class Output_MyMakeAndModel : Window
    {         

        #region Constructor

        public Output_MyMakeAndModel()
        {
            // Builds controls from the XAML; named elements are null until this runs.
            InitializeComponent();
        }

        #endregion Constructor        
    }
}
