using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for RefreshProcedures.xaml
    /// </summary>
    public partial class RefreshProcedures : Window
    {
        /// <summary>
        /// The XAML binds to the view model the caller sets as DataContext.
        /// </summary>
        public RefreshProcedures()
        {
            InitializeComponent();
        }
    }
}
