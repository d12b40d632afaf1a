using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Core.Api.Interface;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// Interaction logic for QueryWizardDialog.xaml
    /// </summary>
    public partial class QueryWizardDialog : Window
    {
        /// <summary>
        /// The XAML has no bindings; controls are reached through named fields.
        /// </summary>
        public QueryWizardDialog()
        {
            InitializeComponent();
        }
    }
}
