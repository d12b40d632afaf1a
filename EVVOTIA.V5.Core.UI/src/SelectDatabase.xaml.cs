using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for SelectDatabase.xaml
    /// </summary>
    public partial class SelectDatabase : Window
    {
        /// <summary>
        /// The XAML binds to the view model the caller sets as DataContext.
        /// </summary>
        public SelectDatabase()
        {
            InitializeComponent();
        }
    }
}
