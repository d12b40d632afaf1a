/*
 * Loads a WPF control's XAML layout and enables or disables a checkbox when a radio button is
 * checked, based on that button's caption.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
	public partial class UC_ControlPanel_Build : UserControl
	{
		public UC_ControlPanel_Build()
		{
			// Required to initialize variables
			InitializeComponent();
		}

        private void ShowInTitle_Copy_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            // The match is on the exact caption text, so any other checked button disables the
            // checkbox.
            if (radioButton.IsChecked == true &&
                radioButton.Content.Equals("Standard or Built or Optional"))
            {
                this.chkStdBuiltOrNA.IsEnabled = true;
            }
            else
            {
                this.chkStdBuiltOrNA.IsEnabled = false;
            }
        }
    }
}
