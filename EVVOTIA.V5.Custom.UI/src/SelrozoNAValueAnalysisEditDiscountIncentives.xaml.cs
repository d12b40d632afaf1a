/*
 * Code-behind for a WPF window; its constructor builds the window from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EVVOTIA.V5.Shared.UI.Styles;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Custom.UI
{
    public partial class SelrozoNAValueAnalysisEditDiscountIncentives : Window
    {
        public SelrozoNAValueAnalysisEditDiscountIncentives()
        {
            // InitializeComponent must run first so the elements named in the XAML exist before
            // anything uses them.
            InitializeComponent();
        }
    }
}
