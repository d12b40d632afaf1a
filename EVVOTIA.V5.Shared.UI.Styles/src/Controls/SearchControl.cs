/*
 * Shows one text box two-way bound to SearchText and carries an SfDataGrid in its DataGrid
 * property; the control's own code only stores that grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.Shared.UI.Styles.Controls
{
    /// <summary>
    /// A search box whose text (SearchText) is bindable, placed by the grid it belongs to (DataGrid).
    /// </summary>
    public class SearchControl : ContentControl
    {
        /// <summary>
        /// SearchText starts empty rather than null and binds two-way by default, so a plain
        /// binding in markup writes typed text back to its source.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(SearchControl),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty DataGridProperty =
            DependencyProperty.Register("DataGrid", typeof(SfDataGrid), typeof(SearchControl), new PropertyMetadata(null));

        public SearchControl()
        {
            var box = new TextBox();
            // PropertyChanged pushes every keystroke to SearchText at once instead of waiting for
            // the box to lose focus.
            box.SetBinding(TextBox.TextProperty, new Binding("SearchText") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Content = box;
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public SfDataGrid DataGrid
        {
            get => (SfDataGrid)GetValue(DataGridProperty);
            set => SetValue(DataGridProperty, value);
        }
    }
}
