/*
 * Loads the XAML-defined layout of a WPF user control; the class adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
	public partial class UC_ControlPanel_Choose : UserControl
	{
        #region Constructors
        public UC_ControlPanel_Choose()
		{
			// Required to initialize variables
			InitializeComponent();
        }
        #endregion
    }
}
