/*
 * Code-behind for a WPF user control; its only logic is loading the XAML-defined content in the
 * constructor, with no further setup.
 */
using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// UC_SelectCountryAndSubjectGroup.xaml 的交互逻辑
    /// </summary>
    public partial class UC_SelectCountryAndSubjectGroup : UserControl
    {
        public UC_SelectCountryAndSubjectGroup()
        {
            InitializeComponent();

        }

    }
}
