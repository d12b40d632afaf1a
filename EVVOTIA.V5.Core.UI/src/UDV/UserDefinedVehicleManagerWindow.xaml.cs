using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI.UDV
{
    /// <summary>
    /// Interaction logic for UserDefinedVehicleManagerWindow.xaml
    /// </summary>
    public partial class ManagerMainWindow : Window
    {
        /// <summary>
        /// Builds the controls declared in the XAML; no data context or command is set here, so
        /// whatever supplies the vehicle, availability choices and schemas must do so after
        /// construction.
        /// </summary>
        public ManagerMainWindow()
        {
            // Named controls are null until this call returns.
            InitializeComponent();
        }

        /// <summary>
        /// Choosing a make narrows the model list to that make's models.
        /// </summary>
        private void ListSchema_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MakeList_SchemaViewModel make = ((FrameworkElement)sender).DataContext as MakeList_SchemaViewModel;
            if (make != null)
            {
                make.ChangeModelAllowedValuesCommand.Execute(((ComboBox)sender).SelectedItem);
            }
        }
    }
}
