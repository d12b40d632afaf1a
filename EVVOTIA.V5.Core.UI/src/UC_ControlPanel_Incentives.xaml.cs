/*
 * Code-behind for the incentives control panel page, which only builds the XAML-defined content.
 */
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    public partial class UC_ControlPanel_Incentives : UserControl
    {
        #region Construct

        /// <summary>
        /// Construct
        /// </summary>
        public UC_ControlPanel_Incentives()
        {
            InitializeComponent();
        }

        #endregion
    }
}
