/*
 * Enables the segment manager window's controls from the selection counts of the segment list and
 * the condition list. The constructor runs both handlers once so the window opens matching an
 * empty selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVVOTIA.V5.Core.UI.Segmentation
{

  public partial class ManagerMainWindow : Window
  {
    public ManagerMainWindow()
    {
      // Runs first because it creates the named controls the handlers use.
      this.InitializeComponent();
      // Null arguments suffice since neither handler reads its sender or event arguments.
      this.SegmentsListBox_SelectionChanged(null,null);
      this.SegmentConditionsList_SelectionChanged(null,null);
    }

    private void SegmentsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.SegmentDetailArea.IsEnabled    = (this.SegmentsListBox.SelectedItems.Count == 1);
      // Only a single selected segment is bound; with none or several the context is cleared.
      this.SegmentDetailArea.DataContext  = (this.SegmentDetailArea.IsEnabled ? this.SegmentsListBox.SelectedItem : null);
      this.gridSegmentType.IsEnabled      = (this.SegmentsListBox.SelectedItems.Count > 0);
      this.ApplyTypeButton.IsEnabled      = (this.SegmentsListBox.SelectedItems.Count > 0);
      this.RunAllButton.IsEnabled         = (this.SegmentsListBox.SelectedItems.Count > 0);
      this.RunSomeButton.IsEnabled        = (this.SegmentsListBox.SelectedItems.Count > 0);
      // Needs some but not all segments selected: with 3 segments, 1 or 2 selected enables it, 0
      // or 3 disables it.
      this.MoveButtons.IsEnabled          = ((this.SegmentsListBox.SelectedItems.Count > 0) && (this.SegmentsListBox.SelectedItems.Count < this.SegmentsListBox.Items.Count));
      this.DeleteButton.IsEnabled         = (this.SegmentsListBox.SelectedItems.Count > 0);
      this.AddConditionButton.IsEnabled   = (this.SegmentsListBox.SelectedItems.Count > 0);
      // Repeats the other handler's condition-button rules so they refresh here too.
      this.EditConditionButton.IsEnabled  = (this.SegmentConditionsList.SelectedItems.Count > 0);
      this.RemoveConditionButton.IsEnabled= (this.SegmentConditionsList.SelectedItems.Count > 0);
    }
    private void SegmentConditionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.AddConditionButton.IsEnabled     = (this.SegmentsListBox.SelectedItems.Count > 0);
      this.EditConditionButton.IsEnabled    = (this.SegmentConditionsList.SelectedItems.Count > 0);
      this.RemoveConditionButton.IsEnabled  = (this.SegmentConditionsList.SelectedItems.Count > 0);
    }

  }
}
