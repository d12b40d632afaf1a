/*
 * Holds one row of the sort-order dialog, wrapping a schema element and its selection with
 * checked, highlighted and ascending flags for binding. Checking IsSelectedForSort calls the
 * owner's callback before the flag changes, so the owner can move the row within its list.
 */
using System.Collections.Generic;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using IQueryInfo = EVVOTIA.V5.Core.Api.Interface.IQueryInfo;

namespace EVVOTIA.V5.Core.UI
{
  public class QuerySortItemViewModel : Notifier
  {
    #region Public Delegates
    public delegate void OnItemSelectedDelegate(QuerySortItemViewModel item);

    public OnItemSelectedDelegate OnItemSelectedForSort;
    #endregion

    #region Constructor

    public QuerySortItemViewModel(KeyValuePair<ISchemaElement, ISelection> sort)
    {
      _selection = sort.Value;
      _schemaitem = sort.Key;
    }

    #endregion

    #region Public Properties

    public string ItemLabel
    {
      get
      {
        // A parent with DataType above 0 prefixes its code: parent "A" and item "B" give "A B".
        // Otherwise only the item code is shown.
        return (SchemaItem.Parent != null && SchemaItem.Parent.DataType > 0)
          ? string.Format("{0} {1}", SchemaItem.Parent.Code, Code)
          : Code;
      }
    }

    public ISelection Selection
    {
      get { return _selection; }
    }

    public ISchemaElement SchemaItem
    {
      get { return _schemaitem; }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        OnPropertyChanged("IsSelected");
      }
    }

    public bool IsSelectedForSort
    {
      get { return _isSelectedForSort; }
      set
      {
        if (_isSelectedForSort == value)
          return;

        // Runs only when the row is checked, not when it is unchecked. The callback sees the old
        // false value, which the owner's MoveAfterLast predicate relies on to place the row after
        // the rows that are already checked. A null callback, as during an object initializer that
        // sets this before the callback, means no move.
        if (value && OnItemSelectedForSort != null)
        {
          OnItemSelectedForSort(this);
        }

        _isSelectedForSort = value;
        OnPropertyChanged("IsSelectedForSort");
      }
    }

    public bool IsASC
    {
      get { return _isASC; }
      set
      {
        if (_isASC == value)
          return;

        _isASC = value;
        OnPropertyChanged("IsASC");
      }
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Rows default to ascending.
    /// </summary>
    private bool _isASC = true;
    private bool _isSelectedForSort = false;
    private bool _isSelected = false;

    private ISelection _selection;
    private ISchemaElement _schemaitem;


    #endregion

    public string Code
    {
      get { return _schemaitem.Code; }
    }
  }
}
