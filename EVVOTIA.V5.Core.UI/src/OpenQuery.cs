using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// The Interaction logic for the Open Query dialog.
    /// Used to select an existing Query.
    /// </summary>
    public partial class OpenQuery : Window
    {
        public OpenQuery()
        {
            // Loads the XAML layout and creates its named controls; it must run first.
            InitializeComponent();
        }
    }
}
