using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for InsertQuerySelections.xaml
    /// </summary>
    public partial class InsertQuerySelections : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InsertQuerySelections()
        {
            // Builds the window from its XAML; the named lists and description blocks are only
            // available after this returns.
            InitializeComponent();
        }
    }
}
