/*
 * Code-behind for a WPF window whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using Syncfusion.Windows.Shared;
using System.Windows;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;

namespace EVVOTIA.V5.Custom.UI
{
	public partial class TalvedexValueAnalysisEditDiscountIncentives : Window
	{
		public TalvedexValueAnalysisEditDiscountIncentives()
		{
            this.InitializeComponent();
		}
    }
}
