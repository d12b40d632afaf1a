/*
 * Backs a wizard page where the user builds a query. The page has a tree of schema items
 * (subjects, their items and the items' attributes) from which rows are picked into an ordered
 * output list, plus conditions and history values attached to whichever element is in focus. The
 * Selections list is written through to Data.CurrentQuery.Selections, and
 * UpdateCurrentQuerySelectionsOrder rebuilds the query's selections in list order after moves and
 * additions. Conditions and histories live both in the query and in HistoryAndConditions, and the
 * tree items' HasCondition and HasHistory flags are kept in step through _flatSchemaItems. The
 * tree, the output list and the condition/history list all set one shared focus field, which the
 * condition, history, definition-of-specs and clear commands then read. OnLoadCommand has to run
 * after construction to load the default query, selections, conditions and histories, and opening
 * or inserting a query reloads them in the same order.
 */
using EVVOTIA.V5.Core.Api;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Helper;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.UI.DefOfSpecs;
using EVVOTIA.V5.V5Monitor.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EVVOTIA.V5.Core.UI
{
    public class QueryByConditionViewModel : WizardPageViewModelBase, ISearchProperty, IDisposable
    {
        /// <summary>
        /// Both delegates are assigned in InitialiseForSearch. Record stores the current tree
        /// selection, and Reset puts it back later so the condition and history panes are rebuilt
        /// for it.
        /// </summary>
        public Action ResetSelectedSchemaItem { get; set; }
        public Action RecordSelectedSchemaItem { get; set; }

        /// <summary>
        /// Read once in the constructor from the user settings, with 43 used when the setting is
        /// absent. Data whose date is older than this many days turns the status colour red and
        /// fills the status tooltip.
        /// </summary>
        int DatabaseOutOfDateDays;
        /// <summary>
        /// Holds the Name, not the Id, of the last query inserted. Open_InsertQueryDialog matches
        /// it by name to preselect that query the next time the dialog opens.
        /// </summary>
        private string _lastUsedQueryId;
        /// <summary>
        /// Read in OnLoadCommandHandler from the DatabaseDefaultQuery section under the current
        /// database code. An empty value means no default query is configured.
        /// </summary>
        private string DefaultQueryName = string.Empty;
        /// <summary>
        /// Computed in ApplyPriceSettingsOnSchemaItems as the number of items that can take a
        /// selection plus all of their attributes. Comparing it with Selections.Count is how
        /// AllItems gets set or cleared when rows are added or removed one at a time.
        /// </summary>
        private int _schemaItemCount = 0;

        /// <summary>
        /// Set by MoveBy while rows are reordered. While it is set, SelectedSelection changes do
        /// not move the focus and do not rebuild the condition and history editors.
        /// </summary>
        private bool _lockSetConditionAndHistory;
        /// <summary>
        /// Set after a query is inserted so that ApplyConditionSelections returns at once instead
        /// of reapplying the editor. The next change of SelectedSchemaItem or SelectedSelection
        /// clears it.
        /// </summary>
        private bool _insertQueryDialogButtonClicked;
        /// <summary>
        /// Snapshot taken by RecordSelectedSchemaItem and restored by ResetSelectedSchemaItem; it
        /// stays null until the first record.
        /// </summary>
        private SchemaItem _currentSelectedSchemaItem_ForSearch;
        /// <summary>
        /// The element that the condition editor, the history editor, the definition-of-specs
        /// command and the clear commands act on. Non-null values come from the tree or the output
        /// list. IsThereNoSchemaItemSelected, NewQueryHandler and deleting the last condition reset
        /// it to null.
        /// </summary>
        private SchemaItem _currentSelectedSchemaItem_ForConditionOrHistory;
        /// <summary>
        /// A list supplied by the caller. Opening or inserting a query appends a stat name chosen
        /// by the sign of the query Id; an Id of zero appends nothing.
        /// </summary>
        private List<string> _storedQueryStats;

        public QuerySharedData Data { get; private set; }

        /// <summary>
        /// Stays null until LoadSchemaItems runs. Most handlers read it without a null check, so
        /// they depend on the tree having been loaded first.
        /// </summary>
        private List<SchemaItem> _flatSchemaItems = null;
        /// <summary>
        /// Holds one entry per condition or history shown to the user. Complementary conditions
        /// added by UpdateComplementaryCondition for paired ids also get an entry here.
        /// </summary>
        public ObservableCollection<SchemaItemViewModel> HistoryAndConditions { get; private set; }

        private SchemaItemViewModel _selectedSchemaItemCondition;
        /// <summary>
        /// Choosing a non-null entry switches to the condition pane and focuses the matching tree
        /// item through SelectSchemaItem_AfterSelectingACondition. Setting null only clears the
        /// field.
        /// </summary>
        public SchemaItemViewModel SelectedSchemaItemCondition
        {
            get { return _selectedSchemaItemCondition; }
            set
            {
                _selectedSchemaItemCondition = value;
                OnPropertyChanged("SelectedSchemaItemCondition");

                if (value != null)
                    SelectSchemaItem_AfterSelectingACondition();
            }
        }

        private SchemaItemViewModel _selectedSchemaItemHistory;
        public SchemaItemViewModel SelectedSchemaItemHistory
        {
            get { return _selectedSchemaItemHistory; }
            set
            {
                _selectedSchemaItemHistory = value;
                OnPropertyChanged("SelectedSchemaItemHistory");

                if(value != null)
                    SelectSchemaItem_AfterSelectingAHistory();
            }
        }

        private SchemaItemViewModel _selectedSchemaItemConditionHistory;
        /// <summary>
        /// Routes a non-null entry to SelectedSchemaItemCondition or SelectedSchemaItemHistory
        /// according to IsCondition and leaves the other property untouched; null clears both. The
        /// backing field is written after the routed setter runs, so this getter still returns the
        /// previous entry while that setter is running.
        /// </summary>
        public SchemaItemViewModel SelectedSchemaItemConditionHistory
        {
            get { return _selectedSchemaItemConditionHistory; }
            set
            {
                if (value != null)
                {
                    if (value.IsCondition)
                        SelectedSchemaItemCondition = value;
                    else
                        SelectedSchemaItemHistory = value;
                }
                else
                {
                    SelectedSchemaItemCondition = null;
                    SelectedSchemaItemHistory = null;
                }

                _selectedSchemaItemConditionHistory = value;
                OnPropertyChanged("SelectedSchemaItemConditionHistory");
            }
        }

        public bool IsChooseByMakeModel { get { return Data.IsChooseByMakeModel; } }

        /// <summary>
        /// Appending is offered only when neither the dialog type nor the shared data flag is
        /// choose-by-make-model.
        /// </summary>
        public bool IsAppendEnabled { get { return Data.DialogType != QueryDialogType.ChooseByMakeModel && !Data.IsChooseByMakeModel; } }

        /// <summary>
        /// GetLastUpdateDate can return null, and in that case the localised unknown text is shown
        /// instead of a date.
        /// </summary>
        public string LastUpdateDate { get { return Data.SelectedDatabase.GetLastUpdateDate()?.ToShortDateString() ?? LanguageManager.GetLanguageString("KeyUnknown"); } }

        private ObservableCollection<SchemaItem> _schemaItems = null;
        /// <summary>
        /// Loaded on first read. If LoadSchemaItems fails, _schemaItems stays null, this getter
        /// returns null, and the next read tries again.
        /// </summary>
        public ObservableCollection<SchemaItem> SchemaItems
        {
            get
            {
                if (_schemaItems == null)
                    LoadSchemaItems();

                return _schemaItems;
            }
        }

        private SchemaItem _selectedSchemaItem;
        /// <summary>
        /// Setting the tree selection marks the item IsSelectedForConditions, makes a non-null
        /// value the focus, rebuilds the condition and history editors, and cancels the skip flag
        /// left by an insert. Setting null keeps the previous focus unless SelectedSelection is
        /// also null.
        /// </summary>
        public SchemaItem SelectedSchemaItem
        {
            get { return _selectedSchemaItem; }
            set
            {
                if (_selectedSchemaItem == value) return;
                // Two different SchemaItem objects for the same element, such as the tree item and
                // its copy in the output list, share a Data.Id. Switching between them is
                // therefore treated as no change and does not rebuild the editors.
                if (_selectedSchemaItem != null && value != null && _selectedSchemaItem.Data.Id.Equals(value.Data.Id)) return;

                _selectedSchemaItem = value;
                if (_selectedSchemaItem != null)
                    _selectedSchemaItem.IsSelectedForConditions = true;

                if (value != null)
                    _currentSelectedSchemaItem_ForConditionOrHistory = value;

                SetConditionAndHistory_AccordingToSelectedSchemaItem();

                _insertQueryDialogButtonClicked = false;

                OnPropertyChanged("SelectedSchemaItem");
            }
        }

        private ConditionViewModelBase _selectedCondition;
        public ConditionViewModelBase SelectedCondition
        {
            get { return _selectedCondition; }
            set
            {
                if (_selectedCondition == value) return;

                _selectedCondition = value;
                OnPropertyChanged("SelectedCondition");
            }
        }

        private History_ConditionViewModel _selectedHistory;
        public History_ConditionViewModel SelectedHistory
        {
            get { return _selectedHistory; }
            set
            {
                if (_selectedHistory == value) return;

                _selectedHistory = value;
                OnPropertyChanged("SelectedHistory");
            }
        }

        /// <summary>
        /// Holds copies of tree items, not the tree objects themselves. Top-level rows have a null
        /// Parent, and each attribute row follows the item row it has as Parent. Rows with
        /// IsAvailable false stay in the list but are kept out of the query's selections.
        /// </summary>
        public ObservableCollection<SchemaItem> Selections { get; private set; }

        private SchemaItem _selectedSelection;
        /// <summary>
        /// When MoveBy's lock is off, a non-null row becomes the focus and the editors are rebuilt.
        /// During a move only the change notification is raised. In both cases the insert skip flag
        /// is cleared.
        /// </summary>
        public SchemaItem SelectedSelection
        {
            get { return _selectedSelection; }
            set
            {
                if (_selectedSelection == value) return;

                _selectedSelection = value;
                OnPropertyChanged("SelectedSelection");

                if (!_lockSetConditionAndHistory)
                {
                    if (value != null)
                        _currentSelectedSchemaItem_ForConditionOrHistory = value;

                    SetConditionAndHistory_AccordingToSelectedSchemaItem();
                }

                _insertQueryDialogButtonClicked = false;
            }
        }

        public IList<string> PropertiesToSearch
        {
            // A new list is built on each read; SchemaItemCode is the only property named for
            // searching.
            get { return new List<string> { "SchemaItemCode" }; }
        }

        private bool _allItems;
        /// <summary>
        /// The setter runs its bulk work even when the value is unchanged: true removes every row
        /// and then ticks every selectable tree item again, and false removes them all. Other code
        /// writes _allItems directly when it only needs to reflect the count, so no bulk action is
        /// triggered.
        /// </summary>
        public bool AllItems
        {
            get { return _allItems; }
            set
            {
                _allItems = value;
                OnPropertyChanged("AllItems");

                if (value == true) 
                {
                    RemoveFromSelectionsInBulk();
                    AddToSelectionsInBulk();
                }
                else
                    RemoveFromSelectionsInBulk();
            }
        }

        public IEnumerable<IQueryInfo> Queries
        {
            get
            {
                // Returns null rather than an empty sequence when no session is open.
                if (Data.CurrentSession == null)
                    return null;

                return Data.CurrentSession.GetSavedQueries();
            }
        }

        /// <summary>
        /// Both capabilities present means the user may switch panes.
        /// SetConditionAndHistory_AccordingToSelectedSchemaItem uses this property and the Or
        /// property below to force the only pane that applies.
        /// </summary>
        public bool SelectedSchemaItem_CanApplyCondition_And_History
        {
            get { return _currentSelectedSchemaItem_ForConditionOrHistory != null && _currentSelectedSchemaItem_ForConditionOrHistory.CanApplyCondition && _currentSelectedSchemaItem_ForConditionOrHistory.CanApplyHistory; }
        }

        public bool SelectedSchemaItem_CanApplyCondition_Or_History
        {
            get { return _currentSelectedSchemaItem_ForConditionOrHistory != null && (_currentSelectedSchemaItem_ForConditionOrHistory.CanApplyCondition || _currentSelectedSchemaItem_ForConditionOrHistory.CanApplyHistory); }
        }

        private bool _showConditionOrHistory = true;
        /// <summary>
        /// True shows the condition pane and false the history pane. ApplyConditionSelections does
        /// nothing while it is false, and ApplySelectedHistoryValues does nothing while it is true.
        /// </summary>
        public bool ShowConditionOrHistory
        {
            get { return _showConditionOrHistory; }
            set
            {
                _showConditionOrHistory = value;
                OnPropertyChanged("ShowConditionOrHistory");
            }
        }

        public bool IsNonVolumesDB { get { return !Data.SelectedDatabase.IsVolumes; } }

        /// <summary>
        /// These flag properties write through to the shared Data and mark the query changed only
        /// when the value really differs, so rebinding the same value does not dirty the query.
        /// </summary>
        public bool IncludeOptionsIncentives
        {
            get { return Data.IncludeOptionsIncentives; }
            set
            {
                if (Data.IncludeOptionsIncentives != value)
                {
                    Data.IncludeOptionsIncentives = value;
                    IsQueryChanged = true;
                    OnPropertyChanged("IncludeOptionsIncentives");
                }
            }
        }

        public bool IsAppendQuery
        {
            get { return Data.IsAppendQuery; }
            set
            {
                if (Data.IsAppendQuery != value)
                {
                    Data.IsAppendQuery = value;
                    IsQueryChanged = true;
                    OnPropertyChanged("IsAppendQuery");
                }
            }
        }

        public bool IsVertical
        {
            get { return Data.IsVertical; }
            set
            {
                if (Data.IsVertical != value)
                {
                    Data.IsVertical = value;
                    IsQueryChanged = true;
                    OnPropertyChanged("IsVertical");
                }
            }
        }

        public bool IsFullSpecsFilter
        {
            get { return Data.IsFullSpecsFilter; }
            set
            {
                if (Data.IsFullSpecsFilter == value) return;

                Data.IsFullSpecsFilter = value;
                IsQueryChanged = true;
                OnPropertyChanged("IsFullSpecsFilter");
            }
        }

        public bool CanUseFullSpecsFilter { get { return Data.CanUseFullSpecsFilter; } }

        private bool _schemaItems_IsExpanded;
        /// <summary>
        /// Every set, even to the same value, reapplies the expansion to all expandable tree items
        /// through ExpandCollapseSchemaItems.
        /// </summary>
        public bool SchemaItems_IsExpanded
        {
            get { return _schemaItems_IsExpanded; }
            set
            {
                _schemaItems_IsExpanded = value;
                OnPropertyChanged("SchemaItems_IsExpanded");
                ExpandCollapseSchemaItems();
            }
        }

        public bool AllowPriceSettings { get { return !(Data.SelectedDatabase.Type == DatabaseType.Volumes); } }

        public RelayCommand<object> RemoveSelectedSelectionsCommand { get; internal set; }

        public override string DisplayName { get { return LanguageManager.GetLanguageString("KeySetconditionsandsortorder"); } }


        public RelayCommand<object> DefOfSpecCommand { get; internal set; }

        /// <summary>
        /// Combines the translated database type, the translated country, the subject group's value
        /// and the data date. When the date is unknown, the localised unknown text takes its place.
        /// </summary>
        public override string DatabaseStatus { get { return (DatabaseTypeToTranslatedTextConverter.Translate(Data.SelectedDatabase.Type.ToString()) + " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(Data.SelectedDatabase.Country.EvvotiaCode) + " (" + Data.SelectedSubjectGroup.Value.Value + ")     " + LanguageManager.GetLanguageString("KeyDateOfData") + " : " + (Data.SelectedDatabase.GetLastUpdateDate()?.ToString() ?? LanguageManager.GetLanguageString("KeyUnknown"))); } }
        /// <summary>
        /// Red when the data is older than DatabaseOutOfDateDays. An unknown date gives Black,
        /// while LastUpdateDate falls back to a text.
        /// </summary>
        public string DatabaseStatusColour { get { return (DateTime.Now - Data.SelectedDatabase.GetLastUpdateDate())?.TotalDays > DatabaseOutOfDateDays ? "Red" : "Black"; } }
        /// <summary>
        /// The comparison with a null date is false, so an unknown date gives no tooltip. For
        /// example, with a limit of 43 days and data 50 days old, the text is built from the
        /// database type and country plus the limit as the second argument.
        /// </summary>
        public string DatabaseStatusTooltip
        {
            get
            {
                if ((DateTime.Now - Data.SelectedDatabase.GetLastUpdateDate())?.TotalDays > DatabaseOutOfDateDays)
                {
                    var args = new object[]
                            {
                                DatabaseTypeToTranslatedTextConverter.Translate(Data.SelectedDatabase.Type.ToString())+ " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(Data.SelectedDatabase.Country.EvvotiaCode),
                                DatabaseOutOfDateDays.ToString()
                            };
                    return string.Format(LanguageManager.GetLanguageString("KeyDatabaseOutOfDate"), args);
                }
                return null;
            }
        }

        public RelayCommand<System.Windows.Window> PricesCommand { get; internal set; }

        private PricesViewModel _pricesViewModel;

        public RelayCommand<System.Windows.Window> SortOrderCommand { get; internal set; }

        public RelayCommand<System.Windows.Window> QueryManagerCommand { get; internal set; }

        /// <summary>
        /// Returns empty when no query is loaded and the localised new-query text when the current
        /// query has a null or empty name.
        /// </summary>
        public string QueryName
        {
            get
            {
                if (Data == null || Data.CurrentQuery == null)
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(Data.CurrentQuery.Name))
                {
                    return LanguageManager.GetLanguageString("KeyNewQuery");
                }
                return Data.CurrentQuery.Name;
            }
        }

        private string _defaultQueryTooltip;
        public string DefaultQueryTooltip
        {
            get { return _defaultQueryTooltip; }
            set
            {
                _defaultQueryTooltip = value;
                OnPropertyChanged("DefaultQueryTooltip");
            }
        }

        private string _defaultQueryColour = "Black";
        public string DefaultQueryColour
        {
            get { return _defaultQueryColour; }
            set
            {
                _defaultQueryColour = value;
                OnPropertyChanged("DefaultQueryColour");
            }
        }

        private string _searchInOutput;
        public string SearchInOutput
        {
            get { return _searchInOutput; }
            set
            {
                _searchInOutput = value;
                OnPropertyChanged("SearchInOutput");
            }
        }

        /// <summary>
        /// The flag is stored in the shared Data, so other pages see the same value. The setter
        /// raises a change notification even when the value does not change.
        /// </summary>
        public bool IsQueryChanged
        {
            get { return Data.IsQueryChanged; }
            set
            {
                Data.IsQueryChanged = value;
                OnPropertyChanged("IsQueryChanged");
            }
        }

        /// <summary>
        /// Sorting is hidden when either the dialog type or the selected query type is
        /// choose-by-make-model.
        /// </summary>
        public bool AllowSortOrder => Data.DialogType != QueryDialogType.ChooseByMakeModel && Data.SelectedQueryType != QueryType.ChooseByMakeModel;

        public RelayCommand<object> ClearConditionCommand { get; protected set; }

        public RelayCommand<object> ClearAllConditionCommand { get; protected set; }

        public RelayCommand ApplyConditionCommand { get; protected set; }

        public DelegateCommand OnLoadCommand { get; private set; }

        public RelayCommand<SchemaItemViewModel> DeleteConditionCommand { get; private set; }

        public DelegateCommand NewQueryCommand { get; private set; }

        public RelayCommand<Window> LoadQueryCommand { get; private set; }

        public RelayCommand<Window> OpenInsertQueryCommand { get; private set; }

        public RelayCommand MoveTopCommand { get; private set; }
        public RelayCommand MoveBottomCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }

        /// <summary>
        /// The collections are created before the commands, because the commands' predicates read
        /// Selections and HistoryAndConditions. Nothing is loaded from the query here; that waits
        /// for OnLoadCommandHandler.
        /// </summary>
        public QueryByConditionViewModel(QuerySharedData data, List<string> storedQueryStats)
        {
            Data = data;
            _storedQueryStats = storedQueryStats;

            Selections = new ObservableCollection<SchemaItem>();
            HistoryAndConditions = new ObservableCollection<SchemaItemViewModel>();

            InitialiseMoveCommands();

            InitialiseCommands();
            InitialiseForSearch();

            IJATOSettingsProvider settingsProvider = new EVVOTIASettingsProvider();
            DatabaseOutOfDateDays = settingsProvider.Query<int>(SourceSettings.User, "User", "DatabaseOutOfDateDays", 43);
        }

        /// <summary>
        /// Runs on page load. It first merges the configured default query into an unnamed current
        /// query, then rebuilds the output list, the conditions and the histories from
        /// Data.CurrentQuery, and finally clears IsQueryChanged because loading is not a user edit.
        /// </summary>
        public void OnLoadCommandHandler(object obj)
        {
            IJATOSettingsProvider settingsProvider = new EVVOTIASettingsProvider();
            DefaultQueryName = settingsProvider.Query<string>(SourceSettings.User, "DatabaseDefaultQuery", Data.CurrentSession.Database.Code, "");

            // The default is applied only when a name is configured and the current query's Name
            // is null. A query that already has a name is left as it is.
            if (DefaultQueryName != "" && Data.CurrentQuery.Name == null)
            {
                var savedQueries = Data.CurrentSession.GetSavedQueries();

                if (savedQueries != null && savedQueries.Any(q => q.Name == DefaultQueryName))
                {
                    var defaultQuery = savedQueries.FirstOrDefault(q => q.Name == DefaultQueryName);

                    ClearAllItemsProperty();

                    bool queryUpdated = false;
                    // LoadQuery reports through the ref flag whether the stored query had to be
                    // updated. In that case the default is not merged; instead the query name is
                    // marked red with the default-query tooltip, as it is when no saved query has
                    // that name.
                    var query = Data.CurrentSession.LoadQuery(defaultQuery.Id, ref queryUpdated);

                    if (!queryUpdated)
                    {
                        Data.CurrentQuery.Selections.Clear();
                        // The current selections are cleared first so that the default's
                        // selections replace them rather than add to them. Conditions are merged
                        // only outside choose-by-make-model mode.
                        Data.CurrentQuery.Merge(query, !Data.IsChooseByMakeModel, true);
                        Data.CurrentQuery.Name = query.Name;
                        OnPropertyChanged("QueryName");
                    }
                    else
                    {
                        DisplayDefaultQueryTooltip();
                    }
                }
                else
                {
                    DisplayDefaultQueryTooltip();
                }
            }

            // The order matters. LoadConditions clears HistoryAndConditions, so it must run before
            // LoadHistories, which appends history entries only for elements not already listed.
            LoadSelection();
            LoadConditions();
            LoadHistories();

            IsQueryChanged = false;
        }

        public override bool IsValid()
        {
            return true;
        }

        public override bool IsSingleSelection()
        {
            return false;
        }

        private void InitialiseMoveCommands()
        {
            // Up and down pass -1 and +1. Bottom passes Selections.Count and top passes 0, both of
            // which CalculateJump hands on unchanged. All four commands are enabled only while a
            // row is focused.
            MoveUpCommand = new RelayCommand(() => MoveBy(-1) , () => SelectedSelection != null);
            MoveDownCommand = new RelayCommand(() => MoveBy(+1), () => SelectedSelection != null);
            MoveBottomCommand = new RelayCommand(() => MoveBy(Selections.Count), () => SelectedSelection != null);
            MoveTopCommand = new RelayCommand(() => MoveBy(0), () => SelectedSelection != null);
        }

        /// <summary>
        /// Moves every row with IsSelected set, in list order. A top-level row moves by a jump
        /// worked out from its neighbours and takes its attribute rows with it. An attribute row
        /// moves only within its parent's available attributes. Afterwards the IsSelected flags and
        /// the focus are restored, and the new order is written to the query.
        /// </summary>
        private void MoveBy(int variation)
        {
            var temp = SelectedSelection;
            _lockSetConditionAndHistory = true;
            var currentlySelected = Selections.Where(s => s.IsSelected == true).ToList();

            // Stops the whole block moving when its first row is already at the top going up, or
            // its last row is at the bottom going down, so the selected rows keep their relative
            // order. The lock is released on this path.
            if ((Selections.IndexOf(currentlySelected[0]) == 0 && variation < 0) || (Selections.IndexOf(currentlySelected[currentlySelected.Count - 1]) == Selections.Count - 1 && variation > 0))
            {
                _lockSetConditionAndHistory = false;
                return;
            }

            // Rows are removed and reinserted while moving, so the selected elements are
            // remembered by their Data and found again afterwards.
            var backUp = currentlySelected.Select(s => s.Data).ToList();

            // When moving down by one with several rows, the block is handled from its last row
            // first so that rows do not swap with each other. For example, with rows 2 and 3
            // selected, row 3 moves to 4 and then row 2 moves to 3. The same reversal is applied
            // when the variation is 0.
            if (variation == 0 || (variation == 1 && backUp.Count > 1))
                currentlySelected.Reverse();

            currentlySelected.ForEach(s =>
            {

                var index = Selections.IndexOf(s);
                var isMovable = true;
                // Each row is checked again here because an earlier move in this loop can bring a
                // row to an edge.
                if ((index == 0 && variation < 0) || (index == Selections.Count - 1 && variation > 0))
                    isMovable = false;

                if (isMovable)
                {
                    var siblings = new List<SchemaItem>();

                    // A top-level row is moved in Selections itself, and its attribute rows, found
                    // by reference to it, are then placed right after it. An attribute row is
                    // moved inside a separate list of its siblings, and ReorderAttributes writes
                    // that new order back after the parent row.
                    if (s.Parent == null)
                    {
                        Selections.MoveBy(s, CalculateJump(s, variation));
                        siblings = Selections.Where(sibling => s == sibling.Parent).ToList();
                    }
                    else
                    {
                        siblings = GetSiblings(s);
                        siblings.MoveBy(s, variation);
                    }

                    ReorderAttributes(siblings);
                }
            });


            // The flags are cleared and restored from the backup both before and after
            // SelectedSelection is reassigned. This way they end as the backed-up set even if that
            // assignment changes them.
            Selections.Where(s => s.IsSelected == true).ToList().ForEach(s => s.IsSelected = false);

            backUp.ForEach(s => Selections.First(i => i.Equals(s)).IfNotNull(x => x.IsSelected = true));
            
            SelectedSelection = temp;

            Selections.Where(s => s.IsSelected == true).ToList().ForEach(s => s.IsSelected = false);

            backUp.ForEach(s => Selections.First(i => i.Equals(s)).IfNotNull(x => x.IsSelected = true));

            // Moving changes only the list, so the query's selection order is rebuilt from it
            // here.
            UpdateCurrentQuerySelectionsOrder();

            _lockSetConditionAndHistory = false;

            Data.IsOrganiseOnly = false;
        }

        /// <summary>
        /// Returns rows whose Parent equals the given row's Parent, keeping only available ones.
        /// The result is empty for a null or top-level row.
        /// </summary>
        private List<SchemaItem> GetSiblings(SchemaItem schemaItem)
        {
            if (schemaItem == null || schemaItem.Parent == null)
                return new List<SchemaItem>();

            return Selections.Where(sibling => schemaItem.Parent.Equals(sibling.Parent))
                            .Where(s => s.IsAvailable)
                            .ToList();
        }

        /// <summary>
        /// Returns 0 and Selections.Count unchanged. Any other negative or zero variation is turned
        /// into the distance back to the previous top-level row, and any positive one into the
        /// distance past the next top-level row and its attributes.
        /// </summary>
        private int CalculateJump(SchemaItem schemaItem, int variation)
        {
            if (variation == 0 || variation == Selections.Count)
                return variation;

            if (variation <= 0)
                return CalculateBackwardJump(schemaItem);

            return CalculateForwardJump(schemaItem);
        }

        /// <summary>
        /// Walks back over attribute rows to the previous top-level row. For example, in [A, a1,
        /// a2, B], moving B at index 3 steps to 2, then 1, then 0 where A has no parent, and
        /// returns 0 - 3 = -3. With no top-level row before it, the walk stops at -1.
        /// </summary>
        private int CalculateBackwardJump(SchemaItem schemaItem)
        {
            var schemaItemIndex = Selections.IndexOf(schemaItem);
            var jumpIndex = schemaItemIndex - 1;

            while (jumpIndex >= 0 && Selections[jumpIndex].Parent != null)
            {
                jumpIndex--;
            }

            return jumpIndex - schemaItemIndex;
        }

        /// <summary>
        /// Walks forward over the row's own attributes to the next top-level row, then adds that
        /// row's attribute count so the moved row lands after them. For example, in [A, a1, B, b1,
        /// b2], moving A at 0 stops at B at index 2, adds B's 2 attributes, and returns 4.
        /// </summary>
        private int CalculateForwardJump(SchemaItem schemaItem)
        {
            var schemaItemIndex = Selections.IndexOf(schemaItem);
            var jumpIndex = schemaItemIndex + 1;

            

            while (jumpIndex < Selections.Count && Selections[jumpIndex].Parent != null)
            {
                jumpIndex++;
            }

            int numberOfChildrensAfter = 0;

            // When no top-level row follows, jumpIndex equals Count and no attribute rows are
            // added.
            if(jumpIndex < Selections.Count)
                numberOfChildrensAfter = Selections.Count(s => s.Parent == Selections[jumpIndex]);

            return jumpIndex + numberOfChildrensAfter  - schemaItemIndex ;
        }

        /// <summary>
        /// Removes the given rows and reinserts them in list order right after the row equal to the
        /// first one's Parent. Unavailable attribute rows are left out by GetSiblings, so they end
        /// up after the reinserted block. If the parent row is not found, IndexOf gives -1 and the
        /// rows go to the top.
        /// </summary>
        private void ReorderAttributes(List<SchemaItem> siblings)
        {
            if (siblings.Count == 0)
                return;

           Selections.Where(sibling => siblings.Contains(sibling)).ToList().ForEach(sibling => Selections.Remove(sibling));

            int parentIndex = Selections.IndexOf(siblings[0].Parent) + 1;
            siblings.ForEach(sibling => Selections.Insert(parentIndex++, sibling));
        }

        #region Command Init

        private void InitialiseCommands()
        {
            RemoveSelectedSelectionsCommand = new RelayCommand<object>(RemoveSelectedSelections, CanRemoveSelectedSelections);
            DefOfSpecCommand = new RelayCommand<object>(ShowDefOfSpec, CanShowDefOfSpec);
            PricesCommand = new RelayCommand<System.Windows.Window>(Open_Prices, CanOpen_Prices);
            QueryManagerCommand = new RelayCommand<System.Windows.Window>(Open_QueryManager);
            OnLoadCommand = new DelegateCommand(OnLoadCommandHandler);
            DeleteConditionCommand = new RelayCommand<SchemaItemViewModel>(DeleteConditionHandler, CanDeleteCondition);
            NewQueryCommand = new DelegateCommand(NewQueryHandler);
            LoadQueryCommand = new RelayCommand<Window>(Open_OpenQueryDialog);
            OpenInsertQueryCommand = new RelayCommand<Window>(Open_InsertQueryDialog);
            // The query is marked changed before the dialog opens, whatever the user then chooses.
            // The dialog works on the query's own selections, and on OK only IsUnique is copied
            // back. The unique option is disabled for Volumes databases.
            SortOrderCommand = new RelayCommand<Window>((Window parent) =>
            {
                if (Selections != null && Selections.Count > 0)
                {
                    IsQueryChanged = true;
                    var viewModel = new QuerySortOrderViewModel(Data.CurrentQuery.Selections);
                    viewModel.IsUnique = Data.CurrentQuery.IsUnique;
                    viewModel.IsUniqueEnabled = !Data.SelectedDatabase.IsVolumes;

                    bool okayed = StylesManager.Show<QuerySortOrderViewModel, QuerySortOrder>(parent, viewModel, true, false);
                    if (okayed)
                    {
                        Data.CurrentQuery.IsUnique = viewModel.IsUnique;
                    }
                }
            }, (o) => Selections != null && Selections.Count > 0);

            // The execute body repeats the can-execute test. After the condition is removed from
            // the query and the list, the editor is rebuilt from the query, which now has no
            // condition for this element, so it shows an empty condition. A UID condition in
            // choose-by-make-model mode cannot be cleared.
            ClearConditionCommand = new RelayCommand<object>(o =>
            {
                if (_currentSelectedSchemaItem_ForConditionOrHistory != null && Data.CurrentQuery != null && Data.CurrentQuery.Conditions.Has(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id, _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code) && !IsUIDConditionInChooseContext())
                {
                    var condition = Data.CurrentQuery.Conditions.Get(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id, _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code);
                    Data.CurrentQuery.Conditions.Remove(_currentSelectedSchemaItem_ForConditionOrHistory.Data, condition);
                    var conditionRemoved = HistoryAndConditions.FirstOrDefault(c => c.SchemaElement == _currentSelectedSchemaItem_ForConditionOrHistory.Data && c.IsCondition);
                    HistoryAndConditions.Remove(conditionRemoved);

                    SelectedCondition = ConditionViewModelBase.Get(_currentSelectedSchemaItem_ForConditionOrHistory.Data, Data.CurrentQuery.Conditions, Data.CurrentQuery, !IsUIDConditionInChooseContext());
                    SchemaItem_SetHasCondition(false);

                    IsQueryChanged = true;
                }
            }, o => _currentSelectedSchemaItem_ForConditionOrHistory != null && Data.CurrentQuery != null && Data.CurrentQuery.Conditions.Has(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id, _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code) && !IsUIDConditionInChooseContext());

            // Returns at once when there are no list entries and no history values. Otherwise
            // every entry goes through RemoveACondition, which keeps UID conditions in
            // choose-by-make-model mode. The open history editor is cleared, then the query's
            // history and every tree item's history flag.
            ClearAllConditionCommand = new RelayCommand<object>(o =>
            {
                if ((HistoryAndConditions == null || HistoryAndConditions.Count <= 0) && (Data.CurrentQuery.History == null || Data.CurrentQuery.History.GetValues().Count <= 0))
                    return;

                SelectedCondition = null;
                HistoryAndConditions.ToList().ForEach(c => RemoveACondition(c));
                if (SelectedHistory != null)
                    SelectedHistory.ClearHistoryCommand.Execute(null);
                Data.CurrentQuery.History.Clear();
                ClearAllHistories();
            }, o => (HistoryAndConditions != null && HistoryAndConditions.Count > 0) || _flatSchemaItems.Any(i => i.HasHistory));

            // Execute is empty. ApplyConditionSelections runs as the CanExecute predicate, so a
            // condition is applied whenever the command's availability is evaluated, and the
            // predicate always reports true.
            ApplyConditionCommand = new RelayCommand(() =>
            {
                //do nothing
            }, () => ApplyConditionSelections());
        }

        /// <summary>
        /// Pushes the condition editor into the query. A condition the editor applies is added as a
        /// new list entry, or refreshes the existing one. If the editor does not apply but the
        /// focused element already has a condition, that condition is removed. In every case past
        /// the early returns, the query is marked changed.
        /// </summary>
        bool ApplyConditionSelections()
        {
            if (!ShowConditionOrHistory)
                return true;

            if (this._insertQueryDialogButtonClicked)
                return true;

            // Apply is called only after CanApply succeeds. A missing editor or a missing query
            // counts as not applied.
            bool applied = SelectedCondition != null && Data.CurrentQuery != null && SelectedCondition.CanApply() && SelectedCondition.Apply();

            if (applied)
            {
                // A new entry is made when no condition entry is focused, or when the focused
                // entry belongs to a different element than the editor. The mirrored condition for
                // a paired element is added along with it.
                if ((SelectedCondition.Apply() && SelectedSchemaItemCondition == null) || (SelectedSchemaItemCondition != null && SelectedSchemaItemCondition.SchemaElement.Id != SelectedCondition.Id))
                {
                    SchemaItem_SetHasCondition(true);
                    Data.CurrentQuery.Conditions.Add(_currentSelectedSchemaItem_ForConditionOrHistory.Data, SelectedCondition.Condition);
                    var conditionVM = new SchemaItemConditionsViewModel(_currentSelectedSchemaItem_ForConditionOrHistory.Data, SelectedCondition.Condition);
                    HistoryAndConditions.Add(conditionVM);
                    SelectedSchemaItemConditionHistory = conditionVM;

                    UpdateComplementaryCondition(conditionVM, true);
                    OnPropertyChanged("SelectedSchemaItemCondition");
                    OnPropertyChanged("HistoryAndConditions");
                }
                else
                {
                    SelectedSchemaItemCondition.NotifyConditionChanged();

                    foreach (var condition in HistoryAndConditions)
                        condition.NotifyConditionChanged();
                }
            }
            else if (_currentSelectedSchemaItem_ForConditionOrHistory != null && Data.CurrentQuery != null)
            {
                if (Data.CurrentQuery.Conditions.Has(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id, _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code) || (HistoryAndConditions != null && HistoryAndConditions.FirstOrDefault(c => c.SchemaElement.Id == _currentSelectedSchemaItem_ForConditionOrHistory.Data.Id) != null))
                {
                    if (!IsUIDConditionInChooseContext())
                    {
                        SchemaItem schema_Item_temp = _currentSelectedSchemaItem_ForConditionOrHistory;
                        var condition = Data.CurrentQuery.Conditions.Get(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id, _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code);
                        Data.CurrentQuery.Conditions.Remove(_currentSelectedSchemaItem_ForConditionOrHistory.Data, condition);

                        var conditionRemoved = HistoryAndConditions.FirstOrDefault(c => c.SchemaElement.Id == _currentSelectedSchemaItem_ForConditionOrHistory.Data.Id && c.IsCondition);

                        HistoryAndConditions.Remove(conditionRemoved);

                        SchemaItem_SetHasCondition(false);
                        UpdateComplementaryCondition((SchemaItemConditionsViewModel)conditionRemoved, false);
                        SelectedSchemaItem = schema_Item_temp;
                        SelectedSelection = schema_Item_temp;

                        OnPropertyChanged("SelectedSchemaItemCondition");
                        OnPropertyChanged("HistoryAndConditions");
                    }
                }
            }

            IsQueryChanged = true;
            
            return true;
        }

        /// <summary>
        /// Keeps a mirrored condition on a second element in step with newCondition. Three pairs of
        /// ids are mapped to each other in both directions; the mirror is the element with the
        /// paired id under a different parent and gets a list entry of its own. For any other id,
        /// the mirror is an element with the same id and data type under a different parent, and
        /// only the query and its flag change. With no match, nothing happens.
        /// </summary>
        private void UpdateComplementaryCondition(SchemaItemConditionsViewModel newCondition, bool Add)
        {
            int Id = 0;
            switch (newCondition.SchemaElement.Id)
            {
                case 500002:
                    Id = 500050;
                    break;
                case 500003:
                    Id = 500051;
                    break;
                case 500004:
                    Id = 500023;
                    break;
                case 500023:
                    Id = 500004;
                    break;
                case 500050:
                    Id = 500002;
                    break;
                case 500051:
                    Id = 500003;
                    break;
            }

            if (Id > 0)
            {
                // Find returns the first match in the flattened tree. The parent-code test makes
                // sure the element under newCondition's own parent is not picked.
                var item1 = _flatSchemaItems.Find(s => s.Data.Id == Id && s.Data.Parent.Code != newCondition.SchemaElement.Parent.Code);
                if (item1!=null)
                {
                    // The mirrored condition takes the condition held by newCondition, which is
                    // set on both add and removal.
                    var conditionVM1 = new SchemaItemConditionsViewModel(item1.Data, newCondition.Condition);
                    if (Add)
                    {
                        Data.CurrentQuery.Conditions.Add(item1.Data, SelectedCondition.Condition);
                        HistoryAndConditions.Add(conditionVM1);
                        item1.HasCondition = true;
                    }
                    else
                    {
                        var condition = Data.CurrentQuery.Conditions.Get(item1.Data.Id, item1.Data.Code);
                        Data.CurrentQuery.Conditions.Remove(item1.Data, condition);

                        var conditionRemoved = HistoryAndConditions.FirstOrDefault(c => c.SchemaElement.Id == item1.Data.Id && c.IsCondition);
                        HistoryAndConditions.Remove(conditionRemoved);
                        item1.HasCondition = false;
                    }
                    OnPropertyChanged("SelectedSchemaItemConditionHistory");
                }
                
            }
            else
            {
                var item = _flatSchemaItems.Find(s => s.Data.Id == newCondition.SchemaElement.Id && s.Data.DataType == newCondition.SchemaElement.DataType && s.Data.Parent.Code != newCondition.SchemaElement.Parent.Code);
                if (item != null)
                {
                    var conditionVM = new SchemaItemConditionsViewModel(item.Data, newCondition.Condition);
                    if (Add)
                    {
                        Data.CurrentQuery.Conditions.Add(item.Data, SelectedCondition.Condition);
                        item.HasCondition = true;
                    }
                    else
                    {
                        var condition = Data.CurrentQuery.Conditions.Get(item.Data.Id, item.Data.Code);
                       
                        Data.CurrentQuery.Conditions.Remove(item.Data, condition);
                        item.HasCondition = false;
                    }
                    OnPropertyChanged("SelectedSchemaItemConditionHistory");
                }
               
            }

        }

        /// <summary>
        /// Resets only the tree flags; the query's history and the list entries are handled by the
        /// caller.
        /// </summary>
        private void ClearAllHistories()
        {
            _flatSchemaItems.ForEach(sI => sI.HasHistory = false);
        }

        /// <summary>
        /// The flag has to land on the tree object the view shows. When the focus came from an
        /// output-list copy, the tree item equal to it is looked up.
        /// </summary>
        private void SchemaItem_SetHasCondition(bool value)
        {
            var schemaItem = SelectedSchemaItem;

            // at this point SelectedSchemaItem is naturally null
            // the next item selected is the _currentSelectedSchemaItem
            if (schemaItem != _currentSelectedSchemaItem_ForConditionOrHistory)
                schemaItem = _flatSchemaItems.Find(sI => sI.Equals(_currentSelectedSchemaItem_ForConditionOrHistory));

            schemaItem.HasCondition = value;
        }

        /// <summary>
        /// Entries for UID elements in choose-by-make-model mode are kept. For the rest, the tree
        /// item found by id has HasCondition cleared whatever the entry's kind, and the entry is
        /// removed from the query's conditions or history according to its kind, then from the
        /// list.
        /// </summary>
        private void RemoveACondition(SchemaItemViewModel condition)
        {
            if (condition.SchemaElement.SchemaType == SchemaType.UID && Data.IsChooseByMakeModel)
                return;

            FindItem(condition.SchemaElement.Id).IfNotNull(i => i.HasCondition = false);

            if (condition.IsCondition)
                Data.CurrentQuery.Conditions.Remove(condition.SchemaElement, ((SchemaItemConditionsViewModel)condition).Condition);
            else
                Data.CurrentQuery.History.Remove(condition.SchemaElement, ((SchemaItemHistoriesViewModel)condition).HistoryValues);

            HistoryAndConditions.Remove(condition);
        }
        #endregion        

        /// <summary>
        /// Each selected row is expanded to itself plus its attribute rows (found by reference), so
        /// removing an item row also removes its attributes. A row listed twice, because both it
        /// and its parent were selected, is found missing on the second pass and skipped.
        /// </summary>
        private void RemoveSelectedSelections(object obj)
        {
            Selections.Where(s => s.IsSelected == true).SelectMany(s =>
            {
                var items = Selections.Where(child => child.Parent == s).ToList();
                items.Add(s);
                return items;
            }).ToList().ForEach(s =>
            {
                PrepareRemoveFromSelections(s, false);
                UnselectCorrespondingSchemaItem(s.Data);

            });
            IsQueryChanged = true;
        }
        protected virtual bool CanRemoveSelectedSelections(object parameter)
        {
            return SelectedSelection != null;
        }

        /// <summary>
        /// Sends a definition-of-specs request for the focused element with three ids. A subject
        /// sends (subject, 0, 0) and an item sends (its parent, item, -1). An attribute sends
        /// (subject, item, attribute), with the item found in one of three ways below. A usage stat
        /// is recorded before each request, and any exception is only logged.
        /// </summary>
        private void ShowDefOfSpec(object obj)
        {
            try
            {
                // The licence number comes from the licence manager when there is one, and from
                // the UI settings otherwise.
                int licenceNumber = Data.LicenceManager != null ? Data.LicenceManager.GetLicenceNumber() : UISettings.Licence;
                if (_currentSelectedSchemaItem_ForConditionOrHistory.Data is ISubject)
                {
                    var item = _currentSelectedSchemaItem_ForConditionOrHistory.Data as ISubject;
                    Client.AddStatsWCF(licenceNumber, "DefOfSpecs");
                    DefOfSpecsManager.SendRequestToDoS((short)UISettings.DatabaseLanguageId,
                              DefOfSpecsHelper.GetDefSpecTypeInt(Data.SelectedDatabase.Type), item.Id, 0, 0, licenceNumber);
                }
                else if (_currentSelectedSchemaItem_ForConditionOrHistory.IsItem)
                {
                    var item = _currentSelectedSchemaItem_ForConditionOrHistory.Data as IItem;
                    Client.AddStatsWCF(licenceNumber, "DefOfSpecs");
                    DefOfSpecsManager.SendRequestToDoS((short)UISettings.DatabaseLanguageId,
                              DefOfSpecsHelper.GetDefSpecTypeInt(Data.SelectedDatabase.Type), item.Parent.Id, item.Id, -1, licenceNumber);
                }
                else if (_currentSelectedSchemaItem_ForConditionOrHistory.IsAttribute)
                {
                    var item = _currentSelectedSchemaItem_ForConditionOrHistory.Data as IAttribute;
                    // An attribute row without an item row above it, or one shown under a subject,
                    // has no item to hand, so the item is looked up in the query's subject group.
                    if (_currentSelectedSchemaItem_ForConditionOrHistory.Parent == null || _currentSelectedSchemaItem_ForConditionOrHistory.Parent.IsSubject)
                    {
                        var par = FindAttributeParentItem(item);
                        if (par != null)
                        {
                            Client.AddStatsWCF(licenceNumber, "DefOfSpecs");
                            DefOfSpecsManager.SendRequestToDoS((short)UISettings.DatabaseLanguageId,
                                  DefOfSpecsHelper.GetDefSpecTypeInt(Data.SelectedDatabase.Type), par.Parent.Id, par.Id, item.Id, licenceNumber);
                        }
                        else
                        {
                            // When no item lists the attribute, an item id is derived from the
                            // attribute id. For example, 1234 gives 1234 - 34 + 1 = 1201.
                            var itemID = (item.Id - (item.Id) % 100) + 1;
                            Client.AddStatsWCF(licenceNumber, "DefOfSpecs");
                            DefOfSpecsManager.SendRequestToDoS((short)UISettings.DatabaseLanguageId,
                                  DefOfSpecsHelper.GetDefSpecTypeInt(Data.SelectedDatabase.Type), item.Parent.Id, itemID, item.Id, licenceNumber);
                        }
                    }
                    else
                    {
                        Client.AddStatsWCF(licenceNumber, "DefOfSpecs");
                        DefOfSpecsManager.SendRequestToDoS((short)UISettings.DatabaseLanguageId,
                                  DefOfSpecsHelper.GetDefSpecTypeInt(Data.SelectedDatabase.Type), item.Parent.Parent.Id, item.Parent.Id, item.Id, licenceNumber);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error("Failed to show Definition of Specifications Details", exc);
            }

        }

        /// <summary>
        /// Scans subjects, then items, then attributes, and returns the first item holding an
        /// attribute with the same id, or null.
        /// </summary>
        private IItem FindAttributeParentItem(IAttribute attr)
        {
            foreach (var subject in Data.CurrentQuery.SubjectGroup.Subjects)
            {
                foreach (var item in subject.Items)
                {
                    foreach (var attrOfItem in item.Attributes)
                    {
                        if (attrOfItem.Id == attr.Id) // Not comparing Data Type.
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        private bool CanShowDefOfSpec(object parameter)
        {
            return _currentSelectedSchemaItem_ForConditionOrHistory != null;
        }

        /// <summary>
        /// A parent window is required. On save, the dialog's callback recomputes price
        /// availability on the tree and the output list and then re-ticks the tree items for the
        /// price attribute rows. Dispose releases that callback.
        /// </summary>
        private void Open_Prices(System.Windows.Window parent)
        {
            if (parent == null)
                return;

            _pricesViewModel = new PricesViewModel(Data.CurrentQuery.PricesSettings)
            {
                CanSetPrices = CanSetPrices(),                
                doOnSave = () =>
                {
                    ApplyPriceSettingsOnSchemaItems();
                    ApplyPriceSettingsOnSelections();
                    AutoSelectSchemaItemPrices();
                }
            };

            var okayed = StylesManager.Show<PricesViewModel, Prices>(parent, _pricesViewModel, true, false);

            if (okayed)
                IsQueryChanged = true;
        }

        /// <summary>
        /// Each price attribute row's tree item is ticked when the row is available and unticked
        /// otherwise. The second argument of SetIsSelected is false here, as it is in the other
        /// reload paths.
        /// </summary>
        private void AutoSelectSchemaItemPrices()
        {
            Selections.Where(s => s.Data.SchemaType.IsPrice() && s.IsAttribute).ToList().ForEach
            (
                s => _flatSchemaItems.Find(sI => sI.Equals(s)).SetIsSelected(s.IsAvailable, false)
            );
        }

        private bool CanOpen_Prices(object parameter)
        {
            return Data.CurrentQuery != null && Data.CurrentQuery.PricesSettings != null;
        }

        private bool IsCurrentQueryNotEmpty()
        {
            return Data.CurrentQuery != null && (Data.CurrentQuery.Selections.ToEnumerable().Count() > 0 || Data.CurrentQuery.Conditions.ToEnumerable().Count() > 0 || Data.CurrentQuery.History.ToEnumerable().Count() > 0);
        }

        /// <summary>
        /// When the query has selections, conditions or history, the user is asked first through
        /// notification 60, and No cancels. The tree is then rebuilt from scratch, so every tree
        /// flag starts cleared and the selection handlers have to be bound again to the new items.
        /// </summary>
        private void NewQueryHandler(object obj)
        {
            try
            {
                if (IsCurrentQueryNotEmpty() && StylesManager.ShowNotification<Window>(null, 60) == MessageBoxResult.No)
                    return;

                ClearAllItemsProperty();

                Selections.Clear();
                HistoryAndConditions.Clear();

                if (Data.CurrentQuery != null)
                {
                    Data.CurrentQuery.Conditions.Clear();
                    Data.CurrentQuery.History.Clear();
                    Data.CurrentQuery.Name = null;
                }

                // LoadSchemaItems replaces _schemaItems with a new collection, and the SchemaItems
                // notification below makes the view bind to it.
                SchemaItems.Clear();
                LoadSchemaItems();
                ReloadFlags_AfterChangingQuery();

                LoadHistories();

                //rebind the onselected and onunselected events as the old references have been cleared.
                _flatSchemaItems.ForEach(x =>
                {
                    if (x.IsSubject)
                    {
                        x.onSelected = new SchemaItem.OnSelection(AddSubjectToSelections);
                        x.onUnselected = new SchemaItem.OnSelection(RemoveHierarchyFromSelections);
                    }
                    else
                    {
                        x.onSelected = new SchemaItem.OnSelection(AddToSelections);
                        x.onUnselected = new SchemaItem.OnSelection(PrepareRemoveFromSelections);
                    }
                });

                SelectedCondition = null;


                _currentSelectedSchemaItem_ForConditionOrHistory = null;

                OnPropertyChanged("SchemaItems");
                OnPropertyChanged("QueryName");

                ClearDefaultQueryTooltip();
            }
            catch (Exception exc)
            {
                Log.Error("Failed to create new query handler", exc);
            }
        }

        /// <summary>
        /// Clears the element's flag and removes the entry from the query and the list; for a
        /// condition, the mirrored condition is removed too. The last remaining entry then takes
        /// the focus. When nothing remains, every selection and the focus are cleared and their
        /// notifications raised. Exceptions are only logged.
        /// </summary>
        private void DeleteConditionHandler(SchemaItemViewModel condition)
        {
            if (condition == null) return;

            try
            {
                var itemFound = FindItem(condition.SchemaElement.Id);

                itemFound.IfNotNull(i =>
                {
                    if (condition.IsCondition)
                        i.HasCondition = false;
                    else
                        i.HasHistory = false;
                });

                if(condition.IsCondition)
                {
                    Data.CurrentQuery.Conditions.Remove(condition.SchemaElement, ((SchemaItemConditionsViewModel)condition).Condition);
                    HistoryAndConditions.Remove(condition);
                    UpdateComplementaryCondition((SchemaItemConditionsViewModel)condition, false);
                }
                else
                {
                    Data.CurrentQuery.History.Remove(condition.SchemaElement, ((SchemaItemHistoriesViewModel)condition).HistoryValues);
                    HistoryAndConditions.Remove(condition);
                }
               

                if (HistoryAndConditions.Count() > 0)
                {
                    SelectedSchemaItemConditionHistory = HistoryAndConditions[HistoryAndConditions.Count() - 1];
                    // A history entry focuses the tree only, so the output-list selection is
                    // cleared.
                    if(SelectedSchemaItemConditionHistory.GetType() == typeof(SchemaItemHistoriesViewModel))
                        SelectedSelection = null;
                }
                else
                {
                    SelectedSchemaItemConditionHistory = null;
                    SelectedSchemaItem = null;
                    SelectedSelection = null;

                    SelectedSchemaItemCondition = null;
                    _currentSelectedSchemaItem_ForConditionOrHistory = null;
                    OnPropertyChanged("SelectedSchemaItem");
                    OnPropertyChanged("SelectedSelection");
                    OnPropertyChanged("SelectedCondition");
                    OnPropertyChanged("SelectedSchemaItemCondition");
                    OnPropertyChanged("SelectedSchemaItem_CanApplyCondition_And_History");
                    OnPropertyChanged("SelectedSchemaItem_CanApplyCondition_Or_History");
                }

                OnPropertyChanged("SelectedSchemaItemConditionHistory");
            }
            catch (Exception exc)
            {
                Log.Error("Failed to delete condition", exc);
            }
        }

        protected virtual bool CanDeleteCondition(SchemaItemViewModel condition)
        {
            // UID conditions cannot be deleted in choose-by-make-model mode; every other entry
            // can.
            return !(condition.SchemaElement.SchemaType == SchemaType.UID && Data.IsChooseByMakeModel);
        }

        /// <summary>
        /// The manager works on the current query and session. OK removes the red default-query
        /// mark, and the name is refreshed whichever button closes the dialog.
        /// </summary>
        private void Open_QueryManager(System.Windows.Window window)
        {
            if (window == null)
                return;

            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                var queryManagerVm = new QueryManagerViewModel(Data.CurrentQuery, Data.CurrentSession);

                var okayed = StylesManager.Show<QueryManagerViewModel, Core.UI.QueryManagerView>(window, queryManagerVm, true, false);
                if (okayed)
                {
                    ClearDefaultQueryTooltip();
                }
                OnPropertyChanged("QueryName");
            });
        }

        private void Open_OpenQueryDialog(Window parent)
        {
            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                var openQueryViewModel = new OpenQueryViewModel(Data.CurrentSession);

                // The dialog receives a notification code to confirm with before it accepts. With
                // unsaved changes it gets 34129 for a query with a positive Id and 60 for Id 0;
                // otherwise it gets -1. For example, a changed query with Id 0 gets 60.
                openQueryViewModel.verifyPriorOkaying = () => IsQueryChanged && Data.CurrentQuery.Id > 0 ? 34129 : (IsQueryChanged && Data.CurrentQuery.Id == 0 ? 60 : -1);
                var open = StylesManager.Show<OpenQueryViewModel, OpenQuery>(parent, openQueryViewModel, true, false);

                if (!open || openQueryViewModel.SelectedQuery == null)
                    return;

                if (openQueryViewModel.SelectedQuery.Id < 0)
                {
                    _storedQueryStats.Add("OpenEVVOTIAQuery");
                }
                else if (openQueryViewModel.SelectedQuery.Id > 0)
                {
                    _storedQueryStats.Add("OpenNonEVVOTIAQuery");
                }

                ClearAllItemsProperty();

                IQuery query = GetQueryFromSession(parent, openQueryViewModel.SelectedQuery.Id);

                // The old query is disposed before the loaded one replaces it in the shared Data,
                // so other pages see the new query too.
                Data.CurrentQuery.Dispose();
                Data.CurrentQuery = query;

                if (!openQueryViewModel.SelectedQuery.IncludeConditions)
                    Data.CurrentQuery.Conditions.Clear();

                // Histories are treated as part of the selections, so leaving out the selections
                // also drops the history.
                if (!openQueryViewModel.SelectedQuery.IncludeSelections)
                {
                    Data.CurrentQuery.Selections.Clear();
                    Data.CurrentQuery.History.Clear();
                }

                // Flags come first, then conditions, then selections with histories, because
                // loading conditions clears the list that the histories are then added to.
                ReloadFlags_AfterChangingQuery();
                ReloadConditions_AfterOverride();
                ReloadSelections_AfterOverride();

                IsQueryChanged = false;
                OnPropertyChanged("QueryName");
                ClearDefaultQueryTooltip();
            });
        }

        private void Open_InsertQueryDialog(Window parent)
        {
            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                var insertQueryViewModel = new InsertQueryViewModel(Data.CurrentSession, Data.IsChooseByMakeModel);

                //default to last used query
                insertQueryViewModel.SelectedQuery = insertQueryViewModel.Queries.FirstOrDefault(q => q.Name == _lastUsedQueryId);

                // In choose-by-make-model mode, the selections-only insert view is shown.
                // Cancelling or choosing nothing leaves the query untouched in both views.
                if (Data.IsChooseByMakeModel)
                {
                    if (!StylesManager.Show<InsertQueryViewModel, InsertQuerySelections>(parent, insertQueryViewModel, true, false) || insertQueryViewModel.SelectedQuery == null)
                        return;
                }
                else
                {
                    if (!StylesManager.Show<InsertQueryViewModel, InsertQuery>(parent, insertQueryViewModel, true, false) || insertQueryViewModel.SelectedQuery == null)
                        return;
                }


                if (insertQueryViewModel.SelectedQuery.Id < 0)
                {
                    _storedQueryStats.Add("InsertEVVOTIAQuery");
                }
                else if (insertQueryViewModel.SelectedQuery.Id > 0)
                {
                    _storedQueryStats.Add("InsertNonEVVOTIAQuery");
                }

                _lastUsedQueryId = insertQueryViewModel.SelectedQuery.Name;

                ClearAllItemsProperty();

                // The built-in default query is applied through the query itself. Override
                // replaces the selection and drops every history entry from the list; otherwise
                // the default is merged in.
                if (insertQueryViewModel.SelectedQuery.IsDefault)
                {
                    if (insertQueryViewModel.Override)
                    {
                        Data.CurrentQuery.OverrideSelectionWithDefault();
                        foreach (var history in HistoryAndConditions.Where(h => h.IsHistory).ToList())
                        {
                            FindItem(history.SchemaElement.Id).IfNotNull(i => i.HasHistory = false);
                            HistoryAndConditions.Remove(history);
                        }
                        OnPropertyChanged("SelectedSchemaItem");
                    }
                    else
                    {
                        Data.CurrentQuery.MergeSelectionWithDefault();
                    }

                    // Having added to CurrentQuery programmatically reflect the changes in the ViewModel
                    if (insertQueryViewModel.Merge)
                    {
                        ReloadSelections_AfterMerging();
                    }
                    else
                    {
                        ReloadSelections_AfterOverride();
                    }
                }
                else
                {
                    IQuery src = GetQueryFromSession(parent, insertQueryViewModel.SelectedQuery.Id);

                    // Selections are cleared only for an override that brings selections.
                    // Conditions and history are cleared whenever the inserted query brings
                    // conditions, even when merging.
                    if (insertQueryViewModel.Override && insertQueryViewModel.SelectedQuery.IncludeSelections)
                    {
                        Data.CurrentQuery.Selections.Clear();
                    }

                    if (insertQueryViewModel.SelectedQuery.IncludeConditions)
                    {
                        Data.CurrentQuery.Conditions.Clear();
                        Data.CurrentQuery.History.Clear();
                    }

                    Data.CurrentQuery.Merge(src, insertQueryViewModel.SelectedQuery.IncludeConditions, insertQueryViewModel.SelectedQuery.IncludeSelections);

                    // An override that brings selections takes the inserted query's name.
                    // Otherwise a named query gets " (*)" appended once; for example, "Sales"
                    // becomes "Sales (*)", and a name already ending in " (*)" is left alone.
                    // Math.Max keeps Substring valid for names shorter than four characters.
                    if (insertQueryViewModel.Override)
                    {
                        if (insertQueryViewModel.SelectedQuery.IncludeSelections)
                        {
                            Data.CurrentQuery.Name = insertQueryViewModel.SelectedQuery.Name;
                            OnPropertyChanged("QueryName");
                        }
                        else if (insertQueryViewModel.SelectedQuery.IncludeConditions && Data.CurrentQuery.Name != null && Data.CurrentQuery.Name != "" && Data.CurrentQuery.Name.Substring(Math.Max(Data.CurrentQuery.Name.Length - 4, 0)) != " (*)")
                        {
                            Data.CurrentQuery.Name = Data.CurrentQuery.Name + " (*)";
                            OnPropertyChanged("QueryName");
                        }
                    }
                    else if (insertQueryViewModel.Merge)
                    {
                        if (Data.CurrentQuery.Name != null && Data.CurrentQuery.Name != "" && Data.CurrentQuery.Name.Substring(Math.Max(Data.CurrentQuery.Name.Length - 4, 0)) != " (*)")
                        {
                            Data.CurrentQuery.Name = Data.CurrentQuery.Name + " (*)";
                            OnPropertyChanged("QueryName");
                        }
                    }

                    // Only the parts the inserted query brought are reloaded into the view.
                    if (insertQueryViewModel.SelectedQuery.IncludeConditions)
                    {
                        ReloadConditions_AfterOverride();
                    }

                    if (insertQueryViewModel.SelectedQuery.IncludeSelections)
                    {
                        if (insertQueryViewModel.Merge)
                        {
                            ReloadSelections_AfterMerging();
                        }
                        else
                        {
                            ReloadSelections_AfterOverride();
                        }
                    }
                }

                // Setting to "InsertQueryButton" to allow "Apply" command takes effect
                _insertQueryDialogButtonClicked = true;
                IsQueryChanged = true;
                ClearDefaultQueryTooltip();
            });
        }
        /// <summary>
        /// Loads a saved query by id, and shows notification 61 first when the session reports that
        /// the stored query was updated. The query is returned either way.
        /// </summary>
        private IQuery GetQueryFromSession(System.Windows.Window parent, int queryID)
        {
            bool queryUpdated = false;
            var query = Data.CurrentSession.LoadQuery(queryID, ref queryUpdated);

            if (queryUpdated)
            {
                StylesManager.ShowNotification<Window>(parent, 61);
            }
            return query;
        }

        /// <summary>
        /// Builds the tree from the current query's subject group and a flat list of its nodes,
        /// then applies the price settings and the item count. If this fails, _schemaItems is reset
        /// to null and _flatSchemaItems keeps its previous value.
        /// </summary>
        private void LoadSchemaItems()
        {
            Log.Info("QueryByConditionViewModel.LoadSchemaItems ------------------> BEG");

            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                var subjects = new List<SchemaItem>(Data.CurrentQuery.SubjectGroup.Subjects.Select(subject => SchemaItem.GetWithChildren(subject)));
                _schemaItems = new ObservableCollection<SchemaItem>(subjects);
                // The flat list holds each subject followed by its items, then each item followed
                // by its attributes. Items therefore appear twice, and Find returns the first
                // occurrence.
                _flatSchemaItems = SchemaItems.SelectMany(subject => { var l = subject.Children.ToList(); l.Insert(0, subject); return l; })
                                .SelectMany(item => { var l = item.Children.ToList(); l.Insert(0, item); return l; }).ToList();

                ApplyPriceSettingsOnSchemaItems();
            }, () =>
            {
                _schemaItems = null;
                Log.Error("Failed to get Schema Items.");
            });

            Log.Info("QueryByConditionViewModel.LoadSchemaItems ------------------> END");

        }

        /// <summary>
        /// Rebuilds the output list from the query's selections, ticks the matching tree items,
        /// adds unavailable price rows and applies the price settings. AllItems is updated through
        /// its field so that no bulk add or remove runs. Nothing happens when there is no current
        /// query.
        /// </summary>
        private void LoadSelection()
        {
            if (Data.CurrentQuery == null)
                return;
            Log.Info("QueryByConditionViewModel.LoadSelection ------------------> BEG");

            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                AddCurrentQuerySelectionsToSelections();
                SetCorrespondingSchemaItemToSelected();
                AddUnavailablePricesAfterLoadSelection();
                ApplyPriceSettingsOnSelections();

                if (_schemaItemCount == Selections.Count())
                {
                    _allItems = true;
                    OnPropertyChanged("AllItems");
                }

                // With SelectedSelection still set, this keeps the focus on that row; otherwise it
                // clears the focus and the editors.
                SelectedSchemaItem = null;

                //rebind the onselected and onunselected events as the old references have been cleared.
                _flatSchemaItems.ForEach(x =>
                {
                    if (x.IsSubject)
                    {
                        x.onSelected = new SchemaItem.OnSelection(AddSubjectToSelections);
                        x.onUnselected = new SchemaItem.OnSelection(RemoveHierarchyFromSelections);
                    }
                    else
                    {
                        x.onSelected = new SchemaItem.OnSelection(AddToSelections);
                        x.onUnselected = new SchemaItem.OnSelection(PrepareRemoveFromSelections);
                    }
                });
            }, "LoadSelection");
            OnPropertyChanged("SelectedSelection");
            Log.Info("QueryByConditionViewModel.LoadSelection ------------------> END");
        }

        /// <summary>
        /// Clearing the list drops history entries too, so LoadHistories has to run afterwards.
        /// Every flat entry with a matching id is flagged, including the duplicate item entries.
        /// </summary>
        private void LoadConditions()
        {
            if (Data.CurrentQuery == null)
                return;

            Log.Info("QueryByConditionViewModel.LoadConditions ------------------> BEG");
            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                HistoryAndConditions.Clear();
                foreach (var element in Data.CurrentQuery.Conditions.ToEnumerable())
                {
                    foreach (var sI in _flatSchemaItems.Where(s => s.Data.Id == element.Key.Id))
                        sI.HasCondition = true;

                    HistoryAndConditions.Add(new SchemaItemConditionsViewModel(element.Key, element.Value));
                }
            }, "LoadConditions");
            OnPropertyChanged("SelectedSchemaItemConditionHistory");
            Log.Info("QueryByConditionViewModel.LoadConditions ------------------> END");
        }

        /// <summary>
        /// History for an id not found in the tree is skipped. An entry is added only when the list
        /// has no entry of either kind for the same element object, so an element with a condition
        /// entry gets no separate history entry.
        /// </summary>
        private void LoadHistories()
        {
            if (Data.CurrentQuery == null)
                return;

            Log.Info("QueryByConditionViewModel.LoadHistories ------------------> BEG");

            Core.UI.ErrorHandling.ExecuteSafely.Catch(() =>
            {
                foreach (var element in Data.CurrentQuery.History.ToEnumerable())
                {
                    var item = FindItem(element.Key.Id);

                    if (item != null)
                    {
                        item.HasHistory = true;

                        var historyVM = History_ConditionViewModel.Get(item, element.Value, Data.CurrentSession.Database.IsVolumes);
                        if (HistoryAndConditions.Where(s => s.SchemaElement == element.Key).Count() == 0)
                            HistoryAndConditions.Add(new SchemaItemHistoriesViewModel(element.Key, element.Value, historyVM.Years));
                    }
                }
            }, "LoadHistories");
            OnPropertyChanged("SelectedSchemaItemConditionHistory");
            Log.Info("QueryByConditionViewModel.LoadHistories ------------------> END");
        }

        /// <summary>
        /// Empties the query's selections and the output list, then unticks every selectable
        /// subject and all of its descendants in the tree.
        /// </summary>
        private void RemoveFromSelectionsInBulk()
        {
            Data.CurrentQuery.Selections.Clear();
            Selections.Clear();
            IsQueryChanged = true;
            //bring all out
            foreach (var schemaItem in SchemaItems.Where(sI => sI.CanApplySelection))
            {
                UpdateSchemaItems(schemaItem, false);
            }

        }

        private bool _isAddingItemsToSelections;
        /// <summary>
        /// The flag stops SetConditionAndHistory_AccordingToSelectedSchemaItem from rebuilding the
        /// editors for every item ticked. The query order is written once at the end.
        /// </summary>
        private void AddToSelectionsInBulk()
        {
            _isAddingItemsToSelections = true;

            foreach (var schemaItem in SchemaItems.Where(sI => sI.CanApplySelection))
            {
                UpdateSchemaItems(schemaItem, true);
            }

            UpdateCurrentQuerySelectionsOrder();
            OnPropertyChanged("Selections");

            _isAddingItemsToSelections = false;
        }

        /// <summary>
        /// Bound as onSelected for subject tree items. Each selectable item and its selectable
        /// attributes are added as output rows; items and attributes that are not available appear
        /// in the list but are not added to the query. With raise false, the caller has to write
        /// the order itself.
        /// </summary>
        private void AddSubjectToSelections(SchemaItem subject, bool raise)
        {
            foreach (var item in subject.Children.Where(sI => sI.CanApplySelection))
            {
                //create a copy of the schema item because when it's selected
                //the schemaItem.IsSelected is set to true and schemaItem.Parent
                //are not pointing to the correct objects
                var parent = SchemaItem.Get(item.Data);

                if (item.IsAvailable)
                    Data.CurrentQuery.Selections.Add(item.Data, Data.CurrentQuery.CreateSelection());
                if (!Selections.Contains(parent))
                    Selections.Add(parent);

                item.Children.Where(sI => sI.CanApplySelection).ToList().ForEach(attribute => 
                {
                    if (attribute.IsAvailable)
                        Data.CurrentQuery.Selections.Add(attribute.Data, Data.CurrentQuery.CreateSelection());

                    SchemaItem attributeClone = null;

                    // Only an attribute whose parent is an item gets that item's row as Parent;
                    // other attributes become top-level rows.
                    if (attribute.IsAttributeAnd_MyParentAnItem)
                        attributeClone = SchemaItem.Get(attribute.Data, parent);
                    else
                        attributeClone = SchemaItem.Get(attribute.Data);

                    attributeClone.IsAvailable = attribute.IsAvailable;

                    if (!Selections.Contains(attributeClone))
                        Selections.Add(attributeClone);
                });
            }

            if (raise)
            {
                UpdateCurrentQuerySelectionsOrder();
                OnPropertyChanged("Selections");
            }
        }

        private void UpdateSchemaItems(SchemaItem schemaItem, bool value)
        {
            //set properties to true always to
            //ensure to update its output when a condition
            //has been applied
            schemaItem.SetIsSelected(value);
            foreach (var child in schemaItem.Children)
                UpdateSchemaItems(child, value);
        }

        /// <summary>
        /// Bound as onSelected for non-subject tree items. A row already in the list is only
        /// focused when select is true. Otherwise a parent item row is created if needed, and a
        /// copy is added to the list, and to the query when available, then focused.
        /// </summary>
        private void AddToSelections(SchemaItem schemaItem, bool select)
        {
            if (schemaItem.IsSubject || !schemaItem.CanApplySelection) return;
            if (Selections.Contains(schemaItem))
            {
                if (select)
                {
                    if (!schemaItem.IsSubject && schemaItem.CanApplySelection)
                        SelectedSchemaItem = schemaItem;

                    UpdateCurrentQuerySelectionsOrder();
                    SelectedSelection = schemaItem;
                }

                return;
            }
      
            var parent = Selections.FirstOrDefault(s => s.Equals(schemaItem.Parent));

            //if my parent has not been added
            //and my parent has attributes that
            //are selectable, then add it
            if (parent == null && schemaItem.IsAttribute && schemaItem.IsAttributeAnd_MyParentAnItem)
            {
                parent = SchemaItem.Get(schemaItem.Parent.Data);
                Data.CurrentQuery.Selections.Add(parent.Data, Data.CurrentQuery.CreateSelection());
                InsertInOutputListBetweenItems(parent);
            }

            var schemaItemClone = SchemaItem.Get(schemaItem.Data, parent);
            schemaItemClone.IsAvailable = schemaItem.IsAvailable;
            
            if (schemaItemClone.IsAvailable)
                Data.CurrentQuery.Selections.Add(schemaItemClone.Data, Data.CurrentQuery.CreateSelection());

            if (schemaItemClone.IsItem || parent == null)
            {
                InsertInOutputListBetweenItems(schemaItemClone);
            }
            else
            {
                var lastAttribute = GetLastAttribute(parent);

                // For example, if the focused row is the parent item row or one of its attributes,
                // the new attribute goes right after the focused row. Otherwise it follows the
                // parent's last available attribute, or the parent row itself when it has none,
                // and as a last resort it is appended.
                if (SelectedSelection != null && (SelectedSelection.Data.Code == schemaItemClone.Parent.Data.Code || SelectedSelection.Data.Parent.Code == schemaItemClone.Parent.Data.Code))
                {
                    Selections.Insert(Selections.IndexOf(SelectedSelection) + 1, schemaItemClone);
                }
                else if (lastAttribute != null)
                {
                    Selections.Insert(Selections.IndexOf(lastAttribute) + 1, schemaItemClone);
                }
                else if (!Selections.Contains(schemaItemClone))
                {
                    Selections.Add(schemaItemClone);
                }

            }

            if (select)
            {
                if (!schemaItem.IsSubject && schemaItem.CanApplySelection)
                    SelectedSchemaItem = schemaItem;

                UpdateCurrentQuerySelectionsOrder();
                SelectedSelection = schemaItem;
            }

            if (_schemaItemCount == Selections.Count())
            {
                _allItems = true;
                OnPropertyChanged("AllItems");
            }

            OnPropertyChanged("SelectedSelection");
        }

        private SchemaItem GetLastAttribute(SchemaItem parent)
        {
            SchemaItem result = null;
            // The last available attribute row under the parent, matched by parent id; when there
            // is none, the parent's own item row.
            result = Selections.Where(s => !s.IsItem && s.IsAvailable && s.Parent != null).LastOrDefault(x => x.Parent.Data.Id == parent.Data.Id);
            if (result == null)
            {
                result = Selections.FirstOrDefault(s => s.IsItem && s.IsAvailable && s.Data.Id == parent.Data.Id);
            }

            return result;
        }

        /// <summary>
        /// Inserts after the focused row and past its attribute rows, so no item's attributes are
        /// split. For example, in [A, a1, B] with A focused, the search starts at 1, skips a1 and
        /// inserts at 2, before B. With no focus, the row is appended if it is not already listed.
        /// </summary>
        private void InsertInOutputListBetweenItems(SchemaItem schemaItemToInsert)
        {
            //for choose by make model
            if (SelectedSelection == null)
            {
                if (!Selections.Contains(schemaItemToInsert))
                    Selections.Add(schemaItemToInsert);

                return;
            }

            var index = Selections.IndexOf(SelectedSelection) + 1;

            while (index < Selections.Count && Selections[index].Parent != null)
            {
                index++;
            }

            Selections.Insert(index, schemaItemToInsert);
        }

        /// <summary>
        /// Bound as onUnselected for non-subject tree items and also used by the remove command.
        /// The row equal to the given item is removed from the list and the query. An item or
        /// top-level row stops there, and an attribute row stops while another available attribute
        /// of the same parent remains.
        /// </summary>
        private void PrepareRemoveFromSelections(SchemaItem schemaItem, bool select)
        {
            var selected = Selections.FirstOrDefault(s => s.Equals(schemaItem));

            if (selected == null)
                return;

            RemoveFromSelections(selected);
            IsQueryChanged = true;

            if (selected.Parent == null)
                return;

            //atribute and all its siblings get removed when no attributes are selected
            var siblings = GetSiblings(selected);
            if (siblings.Count(s => s.IsAvailable) > 0)
                return;

            siblings.ForEach(s =>
            {
                Selections.Remove(s);
                UnselectCorrespondingSchemaItem(s.Data);
            });

            // Reached only for the last available attribute of its parent. The tree item then
            // becomes SelectedSchemaItem if it can take a selection.
            if (!schemaItem.IsSubject && schemaItem.CanApplySelection)
                SelectedSchemaItem = schemaItem;
        }

        /// <summary>
        /// The focus is moved before the row is removed, so the list never keeps a focused row that
        /// is gone. AllItems is cleared as soon as the row count no longer matches the item count.
        /// </summary>
        private void RemoveFromSelections(SchemaItem selected)
        {
            if (Data.CurrentQuery.Selections.Has(selected.Data))
            {
                Data.CurrentQuery.Selections.Remove(selected.Data, Data.CurrentQuery.Selections.Get(selected.Data));
            }

            SetCurrentSelectionBasedOn(selected);
            Selections.Remove(selected);

            if (_schemaItemCount != Selections.Count())
            {
                _allItems = false;
                OnPropertyChanged("AllItems");
            }
        }

        /// <summary>
        /// Bound as onUnselected for subject tree items. Removes the element and, recursively, all
        /// its descendants from the query and from the list; Remove drops the first row equal to
        /// each.
        /// </summary>
        private void RemoveHierarchyFromSelections(SchemaItem parent, bool select)
        {
            if (Data.CurrentQuery.Selections.Has(parent.Data))
            {
                Data.CurrentQuery.Selections.Remove(parent.Data, Data.CurrentQuery.Selections.Get(parent.Data));
            }

            Selections.Remove(parent);

            foreach (var child in parent.Children)
                RemoveHierarchyFromSelections(child, select);
        }

        /// <summary>
        /// Focuses the nearest available row above the one being removed. For example, in [A, a1
        /// unavailable, a2], removing a2 steps to a1 and then to A. Index 0 is used even when that
        /// row is unavailable, and removing the first row focuses that row itself just before it
        /// goes.
        /// </summary>
        private void SetCurrentSelectionBasedOn(SchemaItem selected)
        {
            var index = Selections.IndexOf(selected);

            if (index == -1) return;

            if (index > 0)
            {
                index--;

                while (index > 0 && !Selections.ElementAt(index).IsAvailable)
                    index--;
            }

            SelectedSelection = Selections.ElementAt(index);
        }

        /// <summary>
        /// Writes the field directly so that clearing AllItems does not run
        /// RemoveFromSelectionsInBulk.
        /// </summary>
        private void ClearAllItemsProperty()
        {
            _allItems = false;
            OnPropertyChanged("AllItems");
        }

        #region Queries

        /// <summary>
        /// After an override, every tree item is unticked and loses its history flag, and the
        /// history editor is dropped, before the selections and histories are read again from the
        /// query.
        /// </summary>
        private void ReloadSelections_AfterOverride()
        {
            _flatSchemaItems.ForEach(sI =>
            {
                sI.SetIsSelected(false, false);
                sI.HasHistory = false;
            });
            SelectedHistory = null;

            LoadSelection();
            LoadHistories();
        }

        private void ReloadConditions_AfterOverride()
        {
            _flatSchemaItems.ForEach(sI => sI.HasCondition = false);
            SelectedCondition = null;
            LoadConditions();
        }

        private void ReloadSelections_AfterMerging()
        {
            LoadSelection();
            LoadHistories();
        }

        /// <summary>
        /// Copies the loaded query's own flags into the shared Data and tells the view.
        /// </summary>
        private void ReloadFlags_AfterChangingQuery()
        {
            Data.IsAppendQuery = Data.CurrentQuery.AccumulateResults;
            Data.IncludeOptionsIncentives = Data.CurrentQuery.EnableOptionsIncentives;
            Data.IsFullSpecsFilter = Data.CurrentQuery.IsFullSpecsFilter;
            OnPropertyChanged("IsAppendQuery");
            OnPropertyChanged("IncludeOptionsIncentives");
            OnPropertyChanged("IsFullSpecsFilter");
        }
        #endregion

        /// <summary>
        /// Searches only the children and grandchildren of the flat entries, so a subject itself is
        /// never returned. The first match by code wins; null means no match.
        /// </summary>
        SchemaItem FindItem(string code)
        {
            foreach (var s in _flatSchemaItems)
                foreach (var i in s.Children)
                {
                    if (i.Data.Code == code) return i;

                    foreach (var attr in i.Children)
                        if (attr.Data.Code == code) return attr;
                }

            return null;
        }

        SchemaItem FindItem(int id)
        {
            foreach (var s in _flatSchemaItems)
                foreach (var i in s.Children)
                {
                    if (i.Data.Id == id) return i;

                    foreach (var attr in i.Children)
                        if (attr.Data.Id == id) return attr;
                }

            return null;
        }

        #region Comand Helper Methods
        /// <summary>
        /// Rebuilds the editors for the current focus. It does nothing during a bulk add and clears
        /// both editors when there is no focus. The condition and history editors are recreated
        /// only when their element id differs from the focus, so values being edited on the same
        /// element survive.
        /// </summary>
        private void SetConditionAndHistory_AccordingToSelectedSchemaItem()
        {
            if (_isAddingItemsToSelections)
                return;

            if (IsThereNoSchemaItemSelected())
                return;

            if (SelectedCondition == null || SelectedCondition.Id != _currentSelectedSchemaItem_ForConditionOrHistory.Data.Id)
            {
                SelectedCondition = ConditionViewModelBase.Get(_currentSelectedSchemaItem_ForConditionOrHistory.Data, Data.CurrentQuery.Conditions, Data.CurrentQuery, !IsUIDConditionInChooseContext());
            }

            // For example, an element that takes conditions but no history is switched to the
            // condition pane. An element that takes both keeps whichever pane is showing.
            if (!SelectedSchemaItem_CanApplyCondition_And_History && SelectedSchemaItem_CanApplyCondition_Or_History)
            {
                ShowConditionOrHistory = _currentSelectedSchemaItem_ForConditionOrHistory.CanApplyCondition;
            }

            SetSelectedSchemaItemCondition();

            if (SelectedHistory == null || !SelectedHistory.Id.Equals(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id))
                SelectedHistory = History_ConditionViewModel.Get(Data, _currentSelectedSchemaItem_ForConditionOrHistory);

            if (SelectedHistory != null)
            {
                SelectedHistory.applySelection = (List<IHistoryValue> selectedHistoryValues) =>
                {
                    ApplySelectedHistoryValues(selectedHistoryValues);
                };

                SetPreviouslyUsedHistoryValues();
            }

            OnPropertyChanged("SelectedSchemaItem_CanApplyCondition_And_History");
            OnPropertyChanged("SelectedSchemaItem_CanApplyCondition_Or_History");
        }

        /// <summary>
        /// Clears the focus when neither the tree nor the output list has a selection. With no
        /// focus, both editors are cleared and true is returned.
        /// </summary>
        private bool IsThereNoSchemaItemSelected()
        {
            if (SelectedSchemaItem == null && SelectedSelection == null)
                _currentSelectedSchemaItem_ForConditionOrHistory = null;

            if (_currentSelectedSchemaItem_ForConditionOrHistory == null)
            {
                SelectedCondition = null;
                SelectedHistory = null;

                OnPropertyChanged("SelectedSchemaItem_CanApplyCondition_And_History");
                OnPropertyChanged("SelectedSchemaItem_CanApplyCondition_Or_History");

                return true;
            }
            return false;
        }

        private void SetSelectedSchemaItemCondition()
        {
            // Matched by id, code and the pane showing. When no entry matches, null goes through
            // the routing setter and clears both the condition and history selections.
            SelectedSchemaItemConditionHistory = HistoryAndConditions.FirstOrDefault(c => c.SchemaElement.Id.Equals(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Id) && c.SchemaElement.Code.Equals(_currentSelectedSchemaItem_ForConditionOrHistory.Data.Code) && c.IsCondition == ShowConditionOrHistory && c.IsHistory == !ShowConditionOrHistory);
            OnPropertyChanged("SelectedSchemaItemConditionHistory");
        }

        private bool IsUIDConditionInChooseContext()
        {
            if (_currentSelectedSchemaItem_ForConditionOrHistory == null)
                return false;

            return _currentSelectedSchemaItem_ForConditionOrHistory.Data.SchemaType == SchemaType.UID && Data.IsChooseByMakeModel;
        }

        /// <summary>
        /// Called back by the history editor. The element's old history is always dropped from the
        /// query first. Non-empty values then add or update a list entry and are stored in the
        /// query, while empty values remove the element's history entry from the list.
        /// </summary>
        private void ApplySelectedHistoryValues(List<IHistoryValue> selectedHistoryValues)
        {
            if (ShowConditionOrHistory) return;

            if (_currentSelectedSchemaItem_ForConditionOrHistory == null)
                return;

            if (Data.CurrentQuery.History.Has(_currentSelectedSchemaItem_ForConditionOrHistory.Data))
            {
                Data.CurrentQuery.History.Remove(_currentSelectedSchemaItem_ForConditionOrHistory.Data, Data.CurrentQuery.History.Get(_currentSelectedSchemaItem_ForConditionOrHistory.Data));
            }

            SchemaItem_SetHasHistory((selectedHistoryValues.Count > 0));

            if (selectedHistoryValues.Count > 0)
            {

                // A new entry is built when no history entry is focused or the focused one is for
                // another element. Any older history entry with the same code is removed first, so
                // each element keeps one history entry.
                if (SelectedSchemaItemHistory == null || (SelectedSchemaItemHistory != null && SelectedSchemaItemHistory.SchemaElement.Id != SelectedHistory.Id))
                {
                    var schemaInSchemaItemConditionHistory = HistoryAndConditions.FirstOrDefault(h => h.SchemaElement.Code == _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code && h.IsHistory);

                    if (schemaInSchemaItemConditionHistory != null)
                        HistoryAndConditions.Remove(schemaInSchemaItemConditionHistory);

                    var history = new SchemaItemHistoriesViewModel(_currentSelectedSchemaItem_ForConditionOrHistory.Data, SelectedHistory.History, SelectedHistory.Years);
                    HistoryAndConditions.Add(history);
                    SelectedSchemaItemConditionHistory = history;
                    OnPropertyChanged("SelectedSchemaItemHistory");
                }
                else
                {
                    ((SchemaItemHistoriesViewModel)SelectedSchemaItemHistory).HistoryValues = SelectedHistory.History;
                    ((SchemaItemHistoriesViewModel)SelectedSchemaItemHistory).YearItems = SelectedHistory.Years;
                    SelectedSchemaItemHistory.NotifyConditionChanged();
                }

                if (!Data.CurrentQuery.History.Has(_currentSelectedSchemaItem_ForConditionOrHistory.Data))
                    Data.CurrentQuery.History.Add(_currentSelectedSchemaItem_ForConditionOrHistory.Data, selectedHistoryValues);

                SelectedHistory.NewlySet = true;
            }
            else
            {
                SelectedHistory.NewlySet = false;

                var historyRemoved = HistoryAndConditions.FirstOrDefault(h => h.SchemaElement.Code == _currentSelectedSchemaItem_ForConditionOrHistory.Data.Code && h.IsHistory);
                HistoryAndConditions.Remove(historyRemoved);
            }

            IsQueryChanged = true;
        }

        /// <summary>
        /// Like SchemaItem_SetHasCondition, the flag is placed on the tree object, found by
        /// equality when the focus came from an output-list copy.
        /// </summary>
        void SchemaItem_SetHasHistory(bool value)
        {
            var schemaItem = SelectedSchemaItem;

            // at this point SelectedSchemaItem is naturally null
            // the next item selected is the _currentSelectedSchemaItem
            if (schemaItem != _currentSelectedSchemaItem_ForConditionOrHistory)
                schemaItem = _flatSchemaItems.Find(sI => sI.Equals(_currentSelectedSchemaItem_ForConditionOrHistory));

            schemaItem.HasHistory = value;
        }

        /// <summary>
        /// Only editors that need previously used values get them. The key is the element code, or
        /// "item : attribute" for an attribute; for example, attribute X under item Y is keyed "Y :
        /// X". When two entries share a key, the first one wins.
        /// </summary>
        private void SetPreviouslyUsedHistoryValues()
        {
            if (!SelectedHistory.RequiresPreviouslyUsed)
                return;

            var previouslyUsed = new Dictionary<string, IEnumerable<IHistoryValue>>();
            var previouslyUsedHistories = _flatSchemaItems.Where(sI => Data.CurrentQuery.History.Has(sI.Data)).ToList();

            previouslyUsedHistories.ForEach(sI =>
            {
                var key = sI.Data.Code;

                if (sI.IsAttribute)
                    key = string.Format("{0} : {1}", sI.Parent.Data.Code, sI.Data.Code);

                if (!previouslyUsed.ContainsKey(key))
                    previouslyUsed.Add(key, Data.CurrentQuery.History.Get(sI.Data));

            });

            SelectedHistory.SetPreviouslyUsed(previouslyUsed);
        }

        private void SelectSchemaItem_AfterSelectingACondition()
        {
            ShowConditionOrHistory = true;
            // The tree item equal to the entry's element is focused, and its output row too when
            // one is listed, since Contains matches the copy by equality.
            SelectedSchemaItem = _flatSchemaItems.Find(sI => sI.Equals(SelectedSchemaItemCondition.SchemaElement));

            if (Selections.Contains(SelectedSchemaItem))
                SelectedSelection = SelectedSchemaItem;
        }

        private void SelectSchemaItem_AfterSelectingAHistory()
        {
            ShowConditionOrHistory = false;
            SelectedSchemaItem = _flatSchemaItems.Find(sI => sI.Equals(SelectedSchemaItemHistory.SchemaElement));

            if (Selections.Contains(SelectedSchemaItem))
                SelectedSelection = SelectedSchemaItem;
        }
        #endregion

        void InitialiseForSearch()
        {
            RecordSelectedSchemaItem = () =>
            {
                _currentSelectedSchemaItem_ForSearch = SelectedSchemaItem;
            };

            ResetSelectedSchemaItem = () =>
            {
                if (_currentSelectedSchemaItem_ForSearch == null)
                    return;

                Log.DebugFormat("ResetSelectedSchemaItem - BEF NULL: {0}", _currentSelectedSchemaItem_ForSearch.Data.Code);
                // Setting null first gets past the setter's same-item check, so assigning the
                // saved item again rebuilds the editors.
                SelectedSchemaItem = null;
                Log.DebugFormat("ResetSelectedSchemaItem - AFT NULL: {0}", _currentSelectedSchemaItem_ForSearch.Data.Code);
                SelectedSchemaItem = _currentSelectedSchemaItem_ForSearch;
                Log.DebugFormat("ResetSelectedSchemaItem - AFT SET: {0}", _currentSelectedSchemaItem_ForSearch.Data.Code);
            };
        }

        void DisplayDefaultQueryTooltip()
        {
            DefaultQueryTooltip = LanguageManager.GetLanguageString("KeyDefaultQueryTooltip");
            // Red marks a configured default query that was missing or had been updated on load;
            // opening, inserting, managing or starting a new query clears it.
            DefaultQueryColour = "Red";
        }

        void ClearDefaultQueryTooltip()
        {
            DefaultQueryTooltip = null;
            DefaultQueryColour = "Black";
        }

        /// <summary>
        /// Rebuilds the output rows from the query's keys, in order. An attribute key whose parent
        /// is an item gets the row of the last key that was not such an attribute as its Parent.
        /// For example, keys [I, a, b] give rows I, a and b, with a and b under I.
        /// </summary>
        private void AddCurrentQuerySelectionsToSelections()
        {
            Selections.Clear();

            SchemaItem parent = null;

            Data.CurrentQuery.Selections.GetKeys().ForEach(key =>
            {
                var schemaItem = SchemaItem.Get(key);
               
                if (schemaItem.CanApplySelection && !Selections.Contains(schemaItem))
                    Selections.Add(schemaItem);

                if (key is IAttribute && key.Parent is IItem)
                    schemaItem.Parent = parent;
                else
                    parent = schemaItem;
            });
        }

        /// <summary>
        /// Ticks the tree item equal to each row and updates its parents. AllItems becomes true
        /// only when every flat entry, subjects included, is ticked.
        /// </summary>
        private void SetCorrespondingSchemaItemToSelected()
        {
            if (_flatSchemaItems == null)
                LoadSchemaItems();

            Selections.ToList().ForEach(s =>
            {
                var schemaItem = _flatSchemaItems.FirstOrDefault(sI => sI.Equals(s));

                if (schemaItem == null)
                    return;

                schemaItem.SetIsSelectedAndUpdateParents(true);

            });

            _allItems = _flatSchemaItems.All(fSI => fSI.IsSelected == true);
            OnPropertyChanged("AllItems");
        }

        private void AddUnavailablePricesAfterLoadSelection()
        {
            // Collects unavailable tree items whose parent is not explicitly unticked and which
            // have no output row yet. Each is inserted as an unavailable copy under its parent
            // row, after that parent's last price sibling or directly after the parent row.
            var pricesFromSchemaItemsToOutput = _flatSchemaItems.Where(sI => !sI.IsAvailable && sI.Parent!=null && sI.Parent.IsSelected != false && Selections.FirstOrDefault(s => s.Equals(sI)) == null).ToList();
            Selections.ToList().ForEach(s =>
            {
                pricesFromSchemaItemsToOutput.FindAll(p => p.Parent.Equals(s)).ToList().ForEach(p => {

                    var clonePrice = SchemaItem.Get(p.Data, s);
                    clonePrice.IsAvailable = false;
                    var SiblingPrices = GetSiblings(p).Where(sibling => sibling.Data.SchemaType.IsPrice());
                    if (SiblingPrices.Count() == 0)
                        Selections.Insert(Selections.IndexOf(s) + 1, clonePrice);
                    else
                        Selections.Insert(Selections.IndexOf(SiblingPrices.Last()) + 1, clonePrice);
                });

            });
        }

        private void UnselectCorrespondingSchemaItem(ISchemaElement schemaElement)
        {
            _flatSchemaItems.FirstOrDefault(sI => sI.Equals(schemaElement)).IfNotNull
            (
                sI => sI.SetIsSelectedAndUpdateParents(false)
            );
        }

        /// <summary>
        /// Saves the existing selection object of every available row, clears the query's
        /// selections and adds them back in list order. Per-selection settings are kept this way.
        /// Rows not already in the query are not added, and unavailable rows are dropped. Failures
        /// are logged.
        /// </summary>
        private void UpdateCurrentQuerySelectionsOrder()
        {
            try
            {
                var selections = new Dictionary<ISchemaElement, ISelection>();

                foreach (var schemaItem in Selections.Where(s => s.IsAvailable))
                {
                    if (Data.CurrentQuery.Selections.Has(schemaItem.Data) && !selections.ContainsKey(schemaItem.Data))
                    {
                        selections.Add(schemaItem.Data, Data.CurrentQuery.Selections.Get(schemaItem.Data));
                    }
                }

                Data.CurrentQuery.Selections.Clear();

                foreach (var schemaItem in Selections)
                {
                    if (selections.ContainsKey(schemaItem.Data))
                    {
                        Data.CurrentQuery.Selections.Add(schemaItem.Data, selections[schemaItem.Data]);
                    }
                }

                IsQueryChanged = true;
            }
            catch (Exception exc)
            {
                Log.Error("Failed to reload selection", exc);
            }
        }

        private bool CanSetPrices()
        {
            // Price settings are not applied for two database types.
            return Data.SelectedDatabase.Type != DatabaseType.Vincentric && Data.SelectedDatabase.Type != DatabaseType.Chilton;
        }

        /// <summary>
        /// The item count is refreshed even when prices cannot be set. It counts selectable items
        /// plus all of their attributes and leaves subjects out. Only price attributes under a
        /// price-typed parent then have their availability set.
        /// </summary>
        private void ApplyPriceSettingsOnSchemaItems()
        {
            List<SchemaItem> _flatSchemaItems_fLTD = null;

                _flatSchemaItems_fLTD = SchemaItems.SelectMany(subject => { var l = subject.Children.ToList(); return l; })
                                .Where(item => item.CanApplySelection)
                                .SelectMany(item => { var l = item.Children.ToList(); l.Insert(0, item); return l; }).ToList();


            _schemaItemCount = _flatSchemaItems_fLTD.Count();
            if (!CanSetPrices())
                return;

            _flatSchemaItems.Where(sI => sI.Data.SchemaType.IsPrice() && sI.Parent != null && sI.Parent.Data.SchemaType == SchemaType.Price).ToList().ForEach(sI =>
            {
                ApplyPriceSettingsOnPriceAttributes(sI);
            });
        }

        /// <summary>
        /// Updates the availability of each price attribute row, then adds it to or removes it from
        /// the query to match, and writes the order again.
        /// </summary>
        private void ApplyPriceSettingsOnSelections()
        {
            if (!CanSetPrices())
                return;

            Selections.Where(selection => selection.Data.SchemaType.IsPrice() && selection.IsAttribute).ToList().ForEach(selection =>
            {
                ApplyPriceSettingsOnPriceAttributes(selection);

                if (selection.IsAvailable)
                {
                    if (!Data.CurrentQuery.Selections.Has(selection.Data))
                        Data.CurrentQuery.Selections.Add(selection.Data, Data.CurrentQuery.CreateSelection());
                }

                else if (Data.CurrentQuery.Selections.Has(selection.Data))
                    Data.CurrentQuery.Selections.Remove(selection.Data, Data.CurrentQuery.Selections.Get(selection.Data));
            });

            UpdateCurrentQuerySelectionsOrder();
        }

        private void ApplyPriceSettingsOnPriceAttributes(SchemaItem schemaItem)
        {
            // Only retail, base and wholesale prices are touched; every other element keeps its
            // availability.
            if (schemaItem.IsRetailPrice)
                schemaItem.IsAvailable = Data.CurrentQuery.PricesSettings.IsPriceIncluded(PriceDataType.RetailPrice);

            else if (schemaItem.IsBasePrice)
                schemaItem.IsAvailable = Data.CurrentQuery.PricesSettings.IsPriceIncluded(PriceDataType.BasePrice);

            else if (schemaItem.IsWholesalePrice)
                schemaItem.IsAvailable = Data.CurrentQuery.PricesSettings.IsPriceIncluded(PriceDataType.WholesalePrice);
        }

        private void ExpandCollapseSchemaItems()
        {
            _flatSchemaItems.Where(sI => sI.CanExpand).ToList().ForEach(sI => 
            {
                // IsSelectedForConditions is read before the expansion changes and written back
                // afterwards.
                bool isSelectedForConditions = sI.IsSelectedForConditions;
                sI.IsExpanded = SchemaItems_IsExpanded;
                sI.IsSelectedForConditions = isSelectedForConditions;
            });
        }

        #region IDisposable Support
        /// <summary>
        /// Drops the prices dialog's callback so that it no longer refers to this view model.
        /// </summary>
        public void Dispose()
        {
            if (_pricesViewModel != null)
            {
                _pricesViewModel.doOnSave = null;
                _pricesViewModel = null;
            }
        }
        #endregion
    }
}
