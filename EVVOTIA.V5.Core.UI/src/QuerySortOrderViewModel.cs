/*
 * Edits the sort order of a query's selections in a dialog. The constructor lists the sorted
 * selections first, by their stored priority and checked, then the unsorted ones unchecked. The
 * user reorders rows with the move commands, and checking a row moves it to the end of the checked
 * block. OK writes each row's direction and its list position back to the selections, then closes
 * through the base class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using log4net;

namespace EVVOTIA.V5.Core.UI
{
  public class QuerySortOrderViewModel : ViewBaseModel<QuerySortOrderViewModel>, ISearchProperty
  {
    #region Constructor

    public QuerySortOrderViewModel(IQueryProperty<ISelection> selection)
    {
      _selection = selection;
      // IsSelectedForSort is set before OnItemSelectedForSort in the initializer, so building the
      // list triggers no moves.
      SortedItems =
        new ObservableCollection<QuerySortItemViewModel>(_selection.ToEnumerable()
                                                                   .Where(i => i.Value.SortOrder != SortOrder.None)
                                                                   .OrderBy(i => i.Value.SortOrderPriority)
                                                                   .Select(
                                                                     item =>
                                                                       new QuerySortItemViewModel(item)
                                                                         {
                                                                           IsSelectedForSort = true,
                                                                           IsASC = item.Value.SortOrder == SortOrder.Asc,
                                                                           OnItemSelectedForSort = MoveNewlySelectedOnTopOfTheList
                                                                         }));

      // Unsorted selections are appended in enumeration order, unchecked but able to move when
      // checked later.
      foreach (var sort in _selection.ToEnumerable().Where(i => i.Value.SortOrder == SortOrder.None))
      {
        SortedItems.Add(new QuerySortItemViewModel(sort) { OnItemSelectedForSort = MoveNewlySelectedOnTopOfTheList });
      }

      _title = LanguageManager.GetLanguageString("KeyQuerysortorder");

      InitialiseMoveCommands();
    }

    #endregion

    #region Overrides

    public override void ExecuteOKCommand(object parameter)
    {
      try
      {
        foreach (var item in _selection.ToEnumerable())
        {
          // Rows are matched by schema element. Because the operands are interface-typed, ==
          // compares references.
          var querySortItemViewModel = SortedItems.FirstOrDefault(i => i.SchemaItem == item.Key);

          if (querySortItemViewModel != null)
          {
            if (querySortItemViewModel.IsSelectedForSort)
            {
              item.Value.SortOrder = querySortItemViewModel.IsASC ? SortOrder.Asc : SortOrder.Desc;
              // The priority is the row's index in the whole list, including any unchecked rows
              // placed above it. Checked rows at indexes 0 and 2 get priorities 0 and 2; the
              // constructor's OrderBy keeps their relative order when the dialog reopens.
              item.Value.SortOrderPriority = SortedItems.IndexOf(querySortItemViewModel);
            }
            else
            {
              item.Value.SortOrder = SortOrder.None;
            }
          }
          else
          {
            // A selection without a matching row loses its sort.
            item.Value.SortOrder = SortOrder.None;
          }
        }
      }
      catch (Exception ex)
      {
        // Selections updated before the failure keep their new values. Returning early skips
        // base.ExecuteOKCommand, so the base OK handling does not run.
        Log.Error("Failed to update sort order", ex);
        StylesManager.ShowNotification(parameter as Window, 55);
        return;
      }

      base.ExecuteOKCommand(parameter);

    }

    #endregion

    #region Private Fields

    private readonly IQueryProperty<ISelection> _selection;
    private QuerySortItemViewModel _selectedItem;
    private bool _isUunique;
    private bool _isUunique_enabled = true;
    private string _title;


    #endregion

    #region Public Properties

    public RelayCommand MoveTopCommand { get; private set; }
    public RelayCommand MoveUpCommand { get; private set; }
    public RelayCommand MoveDownCommand { get; private set; }
    public RelayCommand MoveBottomCommand { get; private set; }

    public QuerySortItemViewModel SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        if (value == _selectedItem)
          return;
        _selectedItem = value;
        NotifyPropertyChanged("SelectedItem");
      }
    }

    public bool IsUniqueEnabled
    {
      get { return _isUunique_enabled; }
      set
      {
        if (value == _isUunique_enabled)
          return;
        _isUunique_enabled = value;
        NotifyPropertyChanged("IsUniqueEnabled");
      }
    }

    public bool IsUnique
    {
      get { return _isUunique; }
      set
      {
        if (value == _isUunique)
          return;
        _isUunique = value;
        NotifyPropertyChanged("IsUnique");
      }
    }

    public string Title
    {
      get { return _title; }
      set
      {
        _title = value;
        NotifyPropertyChanged("Title");
      }
    }

    public ObservableCollection<QuerySortItemViewModel> SortedItems { get; private set; }

    public IList<string> PropertiesToSearch
    {
      // The search box filters rows by their displayed label.
      get { return new List<string> { "ItemLabel" }; }
    }

    #endregion

    #region Private Methods

    private void InitialiseMoveCommands()
    {
      // Each command moves the highlighted row by the offset that the extension method gives. It
      // is enabled only when a row is highlighted and CanMove accepts that offset.
      MoveUpCommand = new RelayCommand(() => MoveBy(SortedItems.Up()),
                                     () => SelectedItem != null && SortedItems.CanMove(SelectedItem, SortedItems.Up()));
      MoveDownCommand = new RelayCommand(() => MoveBy(SortedItems.Down()),
                                     () => SelectedItem != null && SortedItems.CanMove(SelectedItem, SortedItems.Down()));
      MoveBottomCommand = new RelayCommand(() => MoveBy(SortedItems.Bottom()),
                                     () => SelectedItem != null && SortedItems.CanMove(SelectedItem, SortedItems.Bottom()));
      MoveTopCommand = new RelayCommand(() => MoveBy(SortedItems.Top()),
                                     () => SelectedItem != null && SortedItems.CanMove(SelectedItem, SortedItems.Top()));
    }

    private void MoveBy(int variation)
    {
      // This ensures we do not loose the selection when moving the item
      ExecuteSafely.Catch(() =>
                              {
                                // Writing the field directly bypasses the setter's equality check,
                                // so SelectedItem is re-announced even though the reference is
                                // unchanged.
                                var tmp = SelectedItem;
                                SortedItems.MoveBy(SelectedItem, variation);
                                _selectedItem = tmp;
                                NotifyPropertyChanged("SelectedItem");
                              });
    }

    void MoveNewlySelectedOnTopOfTheList(QuerySortItemViewModel item)
    {
      // The row's own flag is still false here, so it is placed right after the last checked row,
      // at the end of the checked block.
      SortedItems.MoveAfterLast(item, i => i.IsSelectedForSort);
      // The moved row becomes the highlighted one, so the move commands act on it next.
      _selectedItem = item;
      NotifyPropertyChanged("SelectedItem");
    }

    #endregion
  }
}
