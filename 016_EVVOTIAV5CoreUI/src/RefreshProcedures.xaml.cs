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
        /// The XAML has no bindings; controls are reached through named fields.
        /// </summary>
        public RefreshProcedures()
        {
            InitializeComponent();
        }
    }
}
