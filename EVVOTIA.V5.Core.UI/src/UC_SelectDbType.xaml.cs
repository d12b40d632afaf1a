/*
 * Code-behind for a WPF user control; its only logic is loading the XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.Model;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// UC_SelectDbType.xaml 的交互逻辑
    /// </summary>
    public partial class UC_SelectDbType : UserControl
    {
        public UC_SelectDbType()
        {
            InitializeComponent();
        }

    }
}
