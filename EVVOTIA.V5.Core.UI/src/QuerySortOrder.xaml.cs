using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for QuerySortOrder.xaml
    /// </summary>
    public partial class QuerySortOrder : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public QuerySortOrder()
        {
            // The sort list, move buttons and uniqueness check box exist only after this call
            // loads the XAML.
            InitializeComponent();
        }
    }
}
