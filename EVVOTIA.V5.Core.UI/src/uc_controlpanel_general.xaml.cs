/*
 * Hosts a WPF user control; its constructor loads the layout defined in XAML, with no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
	public partial class UC_ControlPanel_General : UserControl
	{
		#region Constructor: UC_ControlPanel_General()
		public UC_ControlPanel_General()
		{
			// Required to initialize variables
			InitializeComponent();
        }
		#endregion Constructor: UC_ControlPanel_General()
	}
}
