using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for UC_ControlPanel_Printing.xaml
    /// </summary>
    public partial class UC_ControlPanel_Printing : UserControl
    {
        public UC_ControlPanel_Printing()
        {
            // Builds the header and footer boxes.
            this.InitializeComponent();
        }

        /// <summary>
        /// Tells the page which box has the focus (the box's Tag holds its focus command), so the
        /// insert buttons write into it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ((ICommand)((FrameworkElement)sender).Tag).Execute(null);
        }
    }
}
