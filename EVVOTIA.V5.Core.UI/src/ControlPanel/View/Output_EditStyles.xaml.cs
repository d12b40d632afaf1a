using EVVOTIA.V5.Core.UI.ControlPanel.Model;
using System.Windows; 

namespace EVVOTIA.V5.Core.UI.ControlPanel.View
{
    /// <summary>
    /// Interaction logic for Output_EditStyles.xaml
    /// </summary>
    public partial class Output_EditStyles : Window
    {          

        #region Constructor

        /// <summary>
        /// Loads the style editor markup. The four sample borders and four sample text boxes share
        /// one grid cell and overlap.
        /// </summary>
        public Output_EditStyles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Leaving the format name box offers Add when a new name was typed.
        /// </summary>
        private void cmbFormats_LostFocus(object sender, RoutedEventArgs e)
        {
            ((ViewModel.OutputEditStylesViewModel)DataContext).LostFocusFormat.Execute(null);
        }

         #endregion Constructor         
    }
}
