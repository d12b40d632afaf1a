/*
 * Code-behind for a WPF user control that, on an add-value click, moves keyboard focus to
 * whichever numeric input box is visible. The integer box is checked before the float box.
 */
using EVVOTIA.V5.Shared.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// UC_PredicatesCondition.xaml 的交互逻辑
    /// </summary>
    public partial class UC_PredicatesCondition : UserControl
    {
        public UC_PredicatesCondition()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The focus call is queued at ContextIdle so it runs after the click and pending layout
        /// are processed, not inside this handler. If both boxes are visible, only the integer box
        /// gets focus. If neither is visible, nothing happens.
        /// </summary>
        private void AddValue_Click(object sender, RoutedEventArgs e)
        {
            if (txtValueInt.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => txtValueInt.Focus()));
                return;
            }

            if (txtValueFloat.Visibility == Visibility.Visible)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => txtValueFloat.Focus()));
                return;
            }            
        }
    }
}
