using System.Windows;

namespace EVVOTIA.V5.Custom.UI
{
	/// <summary>
	/// Interaction logic for DradeRioVolumesReports.xaml
	/// </summary>
	public partial class DradeRioVolumesReports : Window
	{
		public DradeRioVolumesReports()
		{
			// The named controls from the XAML stay null until this has run.
			this.InitializeComponent();			
		}
	}
}
