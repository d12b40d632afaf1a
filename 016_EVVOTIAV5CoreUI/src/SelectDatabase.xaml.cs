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
        /// The XAML has no bindings; controls are reached through named fields.
        /// </summary>
        public SelectDatabase()
        {
            InitializeComponent();
        }
    }
}
