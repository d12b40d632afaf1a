/*
 * Chooses the template for a year row by reading the view model of the enclosing UserControl. Rows
 * that are not YearItems, or that have no framework element as their container, get no template.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EVVOTIA.V5.Shared.UI.Styles;

namespace EVVOTIA.V5.Core.UI
{
    public class PeriodTemplateSelector : DataTemplateSelector
    {
        public DataTemplate YearTemplate { get; set; }
        public DataTemplate YearTemplateSingle { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var parent = container as FrameworkElement;

            if (parent != null && item != null && item is YearItem)
            {

                var userControl = parent.FindVisualParent<UserControl>();

                // With no enclosing UserControl, control falls through to null instead of the
                // default year template.
                if (userControl != null)
                {
                    var viewModel = userControl.DataContext as History_ConditionViewModel;
                    if (viewModel != null)
                    {
                        var yearItem = item as YearItem;
                        // The single-period template is used only when the year has exactly one
                        // period, the view model shows volumes and that period's name equals the
                        // view model description; otherwise the normal year template is used.
                        if (yearItem.Periods.Count == 1 && viewModel.IsVolumes&& viewModel.Description == yearItem.Periods.First().PeriodName)
                        {
                            return YearTemplateSingle;
                        }
                        else
                        {
                            return YearTemplate;
                        }

                    }
                    else
                    {
                        return YearTemplate;
                    }
                }
            }
            return null;
        }
    }
}
