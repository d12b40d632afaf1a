/*
 * WPF window that, on a left mouse press over a check box, stores that check box's Uid as an
 * integer in the static SelrozoNACheckBoxId.checkBoxId.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVVOTIA.V5.Custom.UI
{
    public partial class SelrozoNAValueAnalysisIncentivesView : Window
    {
        public SelrozoNAValueAnalysisIncentivesView()
        {
            InitializeComponent();
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // int.Parse throws if the Uid is empty or not a whole number.
            SelrozoNACheckBoxId.checkBoxId = int.Parse(cb.Uid);
        }
    }
}
