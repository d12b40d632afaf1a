using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// The Interaction logic for the Query Manager dialog, used to save, rename and delete Queries
    /// </summary>
    public partial class QueryManagerView : Window
    {
        public QueryManagerView()
        {
            // Loads the XAML layout and creates its named controls; it must run first.
            InitializeComponent();
        }
    }
}
