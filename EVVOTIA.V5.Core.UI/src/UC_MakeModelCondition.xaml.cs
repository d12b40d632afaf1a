/*
 * Code-behind for a WPF user control; its only logic is loading the XAML-defined content in the
 * constructor.
 */
using EVVOTIA.V5.Shared.Model;
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// UC_MakeModelCondition.xaml 的交互逻辑
    /// </summary>
    public partial class UC_MakeModelCondition : UserControl
    {
        public UC_MakeModelCondition()
        {
            InitializeComponent();
        }

    }
}
