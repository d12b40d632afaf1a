using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for StoredQueries.xaml
    /// </summary>
    public partial class StoredQueries : Window
    {
        /// <summary>
        /// Bindings resolve only after the caller sets a DataContext.
        /// </summary>
        public StoredQueries()
        {
            InitializeComponent();
        }
    }
}
