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
        /// The XAML binds to the wizard's view model and shows each page through its template.
        /// </summary>
        public QueryWizardDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The condition page loads the query's selections, conditions and histories when shown.
        /// </summary>
        private void QueryByCondition_Loaded(object sender, RoutedEventArgs e)
        {
            ((QueryByConditionViewModel)((FrameworkElement)sender).DataContext).OnLoadCommand.Execute(null);
        }

        /// <summary>
        /// The tree's selection is read-only to bindings, so the chosen schema item is passed on here.
        /// </summary>
        private void SchemaItems_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((QueryByConditionViewModel)((FrameworkElement)sender).DataContext).SelectedSchemaItem = e.NewValue as SchemaItem;
        }
    }
}
