/*
 * A WPF user control whose constructor just loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
	public partial class UC_ControlPanel_Licence : UserControl
	{
		public UC_ControlPanel_Licence()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
