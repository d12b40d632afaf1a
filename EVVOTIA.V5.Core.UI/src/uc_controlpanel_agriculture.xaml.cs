using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
	public partial class UC_ControlPanel_Agriculture : UserControl
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public UC_ControlPanel_Agriculture()
		{
			// Required to initialize variables
			InitializeComponent();
		}
    }
}
