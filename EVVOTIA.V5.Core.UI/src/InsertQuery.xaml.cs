using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for InsertQuery.xaml
    /// </summary>
    public partial class InsertQuery : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InsertQuery()
        {
            // The XAML must be loaded here before any code touches QueriesListBox or
            // QueryNameListBox, which are null until then.
            InitializeComponent();
        }
    }
}
