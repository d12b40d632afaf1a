/*
 * Hosts a WPF user control whose layout is defined in XAML; the constructor just loads that
 * markup.
 */
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
	public partial class UC_ControlPanel_AnalysisLines : UserControl
	{
		#region Constructor: UC_ControlPanel_AnalysisLines()
		public UC_ControlPanel_AnalysisLines()
		{
			// Required to initialize variables
			InitializeComponent();
		}
		#endregion Constructor: UC_ControlPanel_AnalysisLines()
	}
}
