/*
 * Backs a WPF screen that lists a database's queries, segments and UDVs in Syncfusion grids, lets
 * the user select rows or pick a saved file, and hands the selected items to an export, import or
 * delete action. Each of the three lists is created empty on first read and filled through the
 * virtual Load hook. Grid selection is copied into each item's IsSelected flag by commands that
 * the view invokes with the grid itself. Running, failed and message state is kept per list and
 * per file kind. File lists are fetched asynchronously from the data layer, and reselecting a file
 * clears the grid filters and calls a repopulate hook.
 */
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.VMMessenger;
using EVVOTIA.V5.Shared.UI.Languages;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// Shared base for the three user-data screens; GetExport, GetImport and GetDelete pick the
    /// concrete subclass, which supplies Load, the action and its follow-up.
    /// </summary>
    public abstract class UserDataViewModel : EVVOTIA.V5.Shared.UI.BaseVM.ViewModel.Notifier
    {
        /// <summary>
        /// Callback type that receives the kind of user data an action dealt with.
        /// </summary>
        public delegate void DoAfterAction(UserDataType userDataType);

        public DoAfterAction doAfterAction;
        /// <summary>
        /// Supplies both the database configuration (used by IsNotVolume and the file fetches) and
        /// the data layer; set once in the constructor.
        /// </summary>
        protected DatabaseViewModel _database;

        /// <summary>
        /// Per-list failure flags; UpdateMessages_OnActionFailed sets them and UpdateMessages
        /// resets them, each through its public property so bindings are notified.
        /// </summary>
        protected bool _queriesHasFailed;
        protected bool _segmentsHasFailed;
        protected bool _udvsHasFailed;

        protected bool _queriesAndSegmentsFileHasFailed;
        protected bool _udvsFileHasFailed;

        /// <summary>
        /// Per-list running flags; IsRunning is true while any one of them is set.
        /// </summary>
        protected bool _queriesIsRunning;
        protected bool _segmentsIsRunning;
        protected bool _udvsIsRunning;

        /// <summary>
        /// Backing lists, left null until the public property is first read; a failed action sets
        /// them back to null so the next read rebuilds and reloads them.
        /// </summary>
        protected ObservableCollection<DatabaseUserDataItem> _queries;
        protected ObservableCollection<DatabaseUserDataItem> _segments;
        protected ObservableCollection<DatabaseUserDataItem> _udvs;

        /// <summary>
        /// Processed counters, changed only through their plain properties and never announced to
        /// bindings.
        /// </summary>
        private int _queriesProcessed = 0; 
        private int _segmentsProcessed = 0; 
        private int _udvsProcessed = 0;

        /// <summary>
        /// Grids captured by the filter-changed commands, so that choosing another file can clear
        /// their filters; null until the view first sends its grid.
        /// </summary>
        private SfDataGrid _queryDataGrid;
        private SfDataGrid _segmentDataGrid;
        private SfDataGrid _udvDataGrid;

        private ICommand _querySelectionChanged;
        private ICommand _segmentSelectionChanged;
        private ICommand _udvSelectionChanged;

        private ICommand _queryFilterChanged;
        private ICommand _segmentFilterChanged;
        private ICommand _udvFilterChanged;

        /// <summary>
        /// True while SelectAll is adding rows, so the selection-changed handlers skip their
        /// per-row copy until the last row is added.
        /// </summary>
        private bool selectAll = false;

        /// <summary>
        /// Selected count and total are passed as the first and second format arguments; with 3 of
        /// 10 queries selected the text gets 3 and 10. The total reads the field, so a list that
        /// has not loaded counts as 0 and no load is started.
        /// </summary>
        public string QueryTextWithNo { get { int queryCount = _queries != null ? _queries.Count : 0; return string.Format(LanguageManager.GetLanguageString("KeyQueriesSelected"), QueriesSelected, queryCount); } }
        public string SegmentsWithNo { get { int segmentsCount = _segments != null ? _segments.Count : 0; return string.Format(LanguageManager.GetLanguageString("KeySegmentsSelected"), SegmentsSelected, segmentsCount); } }
        /// <summary>
        /// Unlike the other two, the total comes from the UDVs property, so reading this text can
        /// create the list and start a UDV load.
        /// </summary>
        public string UdvBarnameWithNo { get { int udvCount = UDVs != null ? UDVs.Count : 0; return string.Format(LanguageManager.GetLanguageString("KeyUdvsSelected"), UDVsSelected, udvCount); } }

        public virtual ObservableCollection<DatabaseUserDataItem> Queries
        {
            get
            {
                // First read creates an empty list before calling Load, so bindings always get a
                // non-null collection and a second read does not load again.
                if(_queries == null)
                {
                    _queries = new ObservableCollection<DatabaseUserDataItem>();
                    Load(UserDataType.Query);
                }
                return _queries;
            }
            set
            {
                // Assigning a list also refreshes the "x of y" text, since both counts depend on
                // the collection.
                _queries = value;
                OnPropertyChanged("Queries");
                OnPropertyChanged("QueryTextWithNo");
            }
        }

        public virtual ObservableCollection<DatabaseUserDataItem> Segments
        {
            get
            {
                if(_segments == null)
                {
                    _segments = new ObservableCollection<DatabaseUserDataItem>();
                    Load(UserDataType.Segment);
                }

                return _segments;
            }
            set
            {
                _segments = value;
                OnPropertyChanged("Segments");
                OnPropertyChanged("SegmentsWithNo");
            }
        }

        public virtual ObservableCollection<DatabaseUserDataItem> UDVs
        {
            get
            {
                if (_udvs == null)
                {
                    _udvs = new ObservableCollection<DatabaseUserDataItem>();
                    // The list is still created for volume databases, so bindings see an empty
                    // collection rather than null.
                    if(IsNotVolume)
                    {
                        // Volume databases do not have UDVs
                        Load(UserDataType.UDV);
                    }
                }
                return _udvs;
            }
            set
            {
                _udvs = value;
                OnPropertyChanged("UDVs");
                OnPropertyChanged("UdvBarnameWithNo");
            }
        }

        /// <summary>
        /// Column definitions for a grid with generated columns; CreateColumn builds the entries.
        /// </summary>
        public ObservableCollection<GridColumn> ColumnCollection { get; set; }

        /// <summary>
        /// Builds a string-typed, filterable text column whose header tooltip repeats the header
        /// text; mappingName must match a property of the bound row for cells to show values.
        /// </summary>
        public GridColumn CreateColumn(string item, string mappingName)
        {
            DataTemplate dataTemplate = CreateToolTipDataTemplate(item);
            GridColumn gridColumn = null;

            gridColumn = new GridTextColumn()
            {
                HeaderText = item,
                MappingName = mappingName,
                ColumnMemberType = typeof(string),
                ShowToolTip = true,
                AllowFiltering = true,
                UseBindingValue = true,
                FilterBehavior = Syncfusion.Data.FilterBehavior.StringTyped,
                ShowHeaderToolTip = true,
                HeaderToolTipTemplate = dataTemplate,
                ColumnSizer = Syncfusion.UI.Xaml.Grid.GridLengthUnitType.SizeToCells
            };

            return gridColumn;
        }

        /// <summary>
        /// Builds the tooltip template by parsing a small XAML document from a string. The text is
        /// HTML-encoded before it goes into the attribute, so a quote, '&amp;' or '&lt;' in a
        /// header does not end the Text attribute or break the XML.
        /// </summary>
        private DataTemplate CreateToolTipDataTemplate(string ToolTip)
        {
            System.IO.StringReader stringReader = new System.IO.StringReader("<DataTemplate\r\n            xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"> \r\n            <TextBlock Text=\"" + System.Web.HttpUtility.HtmlEncode(ToolTip) + "\"/>\r\n            </DataTemplate>");

            XmlReader xmlReader = XmlReader.Create(stringReader);

            return XamlReader.Load(xmlReader) as DataTemplate;

        }

        #region QueriesOrSegments Property

        /// <summary>
        /// True when either the query list or the segment list has at least one row with IsSelected
        /// set.
        /// </summary>
        protected bool QueriesOrSegmentsHasSelections
        {
            get
            {
                return QueriesHasSelections || SegmentsHasSelections;
            }
        }

        #endregion

        #region UIR MARK EXPORT

        protected bool QueriesHasSelections
        {
            // Reading this property also raises change notices for all three "x of y" texts, so
            // each check of the query selection refreshes those labels as well.
            get
            {
                OnPropertyChanged("UdvBarnameWithNo");
                OnPropertyChanged("SegmentsWithNo");
                OnPropertyChanged("QueryTextWithNo");
                // A list that has not been created yet counts as having no selection, and the
                // check does not start a load.
                if (_queries == null)
                {
                    return false;
                }
                return _queries.Any(userData => userData.IsSelected == true);
            }
        }

        public int QueriesSelected
        {
            get
            {
                if(_queries != null)
                {
                    // Counts IsSelected rows in the loaded list; returns 0 before the list exists,
                    // without creating it.
                    return _queries.Where(userData => userData.IsSelected == true).ToList().Count();
                }
                return 0;
            }
        }

        public int QueriesProcessed
        {
            get
            {
                return _queriesProcessed;
            }
            set
            {
                _queriesProcessed = value;
            }
        }
        #endregion

        #region SEGMENT EXPORT

        protected bool SegmentsHasSelections
        {
            get
            {
                if (_segments == null)
                {
                    return false;
                }
                return _segments.Any(userData => userData.IsSelected == true);
            }
        }

        public int SegmentsSelected
        {
            get
            {
                if (_segments != null)
                {
                    return _segments.Where(userData => userData.IsSelected == true).ToList().Count();
                }
                return 0;
            }
        }


        public int SegmentsProcessed 
        { 
            get
            {
                return _segmentsProcessed;
            }
            set
            {
                _segmentsProcessed = value;
            }
        }

        #endregion

        #region UDV BARNAME EXPORT

        protected bool UDVsHasSelections
        {
            get
            {
                if (_udvs == null)
                {
                    return false;
                }
                return _udvs.Any(userData => userData.IsSelected == true);
            }
        }

        public int UDVsSelected
        {
            get
            {
                if (_udvs != null)
                {
                    return _udvs.Where(userData => userData.IsSelected == true).ToList().Count();
                }
                return 0;
            }
        }

        public int UDVsProcessed 
        { 
            get
            {
                return _udvsProcessed;
            }
            set
            {
                _udvsProcessed = value;
            }
        }

        #endregion

        #region FILES

        private string _queriesAndSegmentsFile = string.Empty;
        private string _udvsFile = string.Empty;
        private ObservableCollection<string> _queriesAndSegmentsFiles = new ObservableCollection<string>();
        private ObservableCollection<string> _udvsFiles = new ObservableCollection<string>();

        public ObservableCollection<string> QueriesAndSegmentsFiles
        {
            get
            {
                return _queriesAndSegmentsFiles;
            }
            set
            {
                _queriesAndSegmentsFiles = value;
                OnPropertyChanged("QueriesAndSegmentsFiles");
            }
        }

        /// <summary>
        /// Selected queries-and-segments file name; assigning it, even to the same value, clears
        /// any filters on the query and segment grids and then calls the populate hook for the new
        /// file.
        /// </summary>
        public string QueriesAndSegmentsFile
        {
            get
            {
                return _queriesAndSegmentsFile;
            }
            set
            {
                _queriesAndSegmentsFile = value;

                OnPropertyChanged("QueriesAndSegmentsFile");

                if (_queryDataGrid != null)
                {
                    // clear filters
                    _queryDataGrid.ClearFilters();
                }

                if (_segmentDataGrid != null)
                {
                    // clear filters
                    _segmentDataGrid.ClearFilters();
                }

                PopulateQueriesAndSegmentsWhenFileIsSelected();
            }
        }

        public ObservableCollection<string> UDVsFiles
        {
            get
            {
                return _udvsFiles;
            }
            set
            {
                _udvsFiles = value;
                OnPropertyChanged("UDVsFiles");
            }
        }

        /// <summary>
        /// Selected UDV file name; assigning it clears the UDV grid's filters and then calls the
        /// UDV populate hook.
        /// </summary>
        public string UDVsFile
        {
            get
            {
                return _udvsFile;
            }
            set
            {
                _udvsFile = value;

                OnPropertyChanged("UDVsFile");

                if(_udvDataGrid != null)
                {
                    // clear filters
                    _udvDataGrid.ClearFilters();
                }

                PopulateUDVsWhenFileIsSelected();
            }
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// Commands bound by the view; InitialiseCommands creates all of them in the constructor.
        /// </summary>
        public RelayCommand ActionOnQueriesAndSegmentsFile { get; set; }
        public RelayCommand ActionOnUDVsFile { get; set; }
        public RelayCommand Action { get; set; }

        public RelayCommand LoadQueriesAndSegmentsCommand { get; set; }
        public RelayCommand LoadUDVsCommand { get; set; }

        #endregion

        #region MESSAGES

        #region QUERY MESSAGE

        private string _queriesMessage = string.Empty;
        public string QueriesMessage
        {
            get
            {
                return _queriesMessage;
            }
            set
            {
                _queriesMessage = value;
                OnPropertyChanged("QueriesMessage");
            }
        }

        #endregion

        #region SEGMENT MESSAGE

        private string _segmentsMessage = string.Empty;
        public string SegmentsMessage
        {
            get
            {
                return _segmentsMessage;
            }
            set
            {
                _segmentsMessage = value;
                OnPropertyChanged("SegmentsMessage");
            }
        }

        #endregion

        #region UDVS MESSAGE

        private string _udvsMessage = string.Empty;
        public string UDVsMessage
        {
            get
            {
                return _udvsMessage;
            }
            set
            {
                _udvsMessage = value;
                OnPropertyChanged("UDVsMessage");
            }
        }

        #endregion
        
        #region QUERIES HAS FAILED

        public bool QueriesHasFailed
        {
            get
            {
                return _queriesHasFailed;
            }
            set
            {
                _queriesHasFailed = value;
                OnPropertyChanged("QueriesHasFailed");
            }
        }
        #endregion

        #region SEGMENTS HAS FAILED

        public bool SegmentsHasFailed
        {
            get
            {
                return _segmentsHasFailed;
            }
            set
            {
                _segmentsHasFailed = value;
                OnPropertyChanged("SegmentsHasFailed");
            }
        }

        #endregion

        #region UDVS HAS FAILED

        public bool UDVsHasFailed
        {
            get
            {
                return _udvsHasFailed;
            }
            set
            {
                _udvsHasFailed = value;
                OnPropertyChanged("UDVsHasFailed");
            }
        }
        #endregion

        #region FILE MESSAGE

        private string _messageForQueriesAndSegmentsFile = string.Empty;
        public string MessageForQueriesAndSegmentsFile
        {
            get
            {
                return _messageForQueriesAndSegmentsFile;
            }
            set
            {
                _messageForQueriesAndSegmentsFile = value;
                OnPropertyChanged("MessageForQueriesAndSegmentsFile");
            }
        }

        private string _messageForUDVsFile = string.Empty;
        public string MessageForUDVsFile
        {
            get
            {
                return _messageForUDVsFile;
            }
            set
            {
                _messageForUDVsFile = value;
                OnPropertyChanged("MessageForUDVsFile");
            }
        }
        #endregion

        #region FILE HAS FAILED

        public bool QueriesAndSegmentsFileHasFailed
        {
            get
            {
                return _queriesAndSegmentsFileHasFailed;
            }
            set
            {
                _queriesAndSegmentsFileHasFailed = value;
                OnPropertyChanged("QueriesAndSegmentsFileHasFailed");
            }
        }

        public bool UdvsFileHasFailed
        {
            get
            {
                return _udvsFileHasFailed;
            }
            set
            {
                _udvsFileHasFailed = value;
                OnPropertyChanged("UdvsFileHasFailed");
            }
        }
        #endregion


        #endregion

        #region Properties

        /// <summary>
        /// Reads the database configuration on each call; when it is false, UDVs stay an empty
        /// list.
        /// </summary>
        public bool IsNotVolume
        {
            get
            {
                return !_database.Config.DatabaseInfo.IsVolumes;
            }
        }

        public bool IsRunning
        {
            get
            {
                return _queriesIsRunning || _segmentsIsRunning || _udvsIsRunning;
            }
        }
        #endregion

        /// <summary>
        /// Commands are created here, so every command property is set before the view binds to
        /// them.
        /// </summary>
        protected UserDataViewModel(DatabaseViewModel dbUpdatesSchedules)
        {
            _database = dbUpdatesSchedules;

            InitialiseCommands();
        }

        /// <summary>
        /// Factory methods that choose the concrete subclass for export, import or delete over the
        /// same database view model.
        /// </summary>
        internal static UserDataViewModel GetExport(DatabaseViewModel dBUpdatesSchedules)
        {
            return new ExportUserDataViewModel(dBUpdatesSchedules);
        }
        internal static UserDataViewModel GetImport(DatabaseViewModel dBUpdatesSchedules)
        {
            return new ImportUserDataViewModel(dBUpdatesSchedules);
        }

        internal static UserDataViewModel GetDelete(DatabaseViewModel dBUpdatesSchedules)
        {
            return new DeleteUserDataViewModel(dBUpdatesSchedules);
        }

        /// <summary>
        /// Reports the outcome first, then applies its effects, using the two abstract steps in
        /// that order.
        /// </summary>
        public void DealWithActionConsequences(DatabaseStatus databaseStatus)
        {
            InformAboutAction(databaseStatus);
            ApplyActionConsequences(databaseStatus);
        }

        private void InitialiseCommands()
        {
            // The main action and the two file actions are enabled through overridable checks; the
            // file actions need a non-empty file name.
            Action = new RelayCommand(() => DoAction(), () => CanDoAction());
            ActionOnQueriesAndSegmentsFile = new RelayCommand(() => DoActionOnQueriesAndSegmentsFile(), () => CanDoActionOnQueriesAndSegmentsFile());
            ActionOnUDVsFile = new RelayCommand(() => DoActionOnUDVsFile(), () => CanDoActionOnUDVsFile());
            
            LoadQueriesAndSegmentsCommand = new RelayCommand(() => 
            { 
                LoadQueriesAndSegmentsFiles(); 
            }, 
            () => 
            { 
                return true; 
            });

            LoadUDVsCommand = new RelayCommand(() => 
            { 
                LoadUDVsFiles(); 
            }, 
            () => 
            { 
                return true; 
            });

            QuerySelectionChanged = new DelegateCommand(OnQuerySelectionChangedCommand);
            SegmentSelectionChanged = new DelegateCommand(OnSegmentSelectionChangedCommand);
            UDVSelectionChanged = new DelegateCommand(OnUDVSelectionChangedCommand);

            // Select-all commands are enabled only when the grid is passed and fewer rows are
            // selected than the list holds; with 10 queries and 10 selected the command is
            // disabled.
            QuerySelectAllCommand = new RelayCommand<object>((object obj) => { SelectAll(obj); },
                                                             canExecute: (object obj) => { if (obj == null) return false; int queryCount = _queries != null ? _queries.Count : 0; return QueriesSelected < queryCount; });

            // Deselect-all commands are enabled only when the grid is passed and at least one row
            // is selected.
            QueryDeselectAllCommand = new RelayCommand<object>((object obj) => { DeselectAll(obj); },
                                                               canExecute: (object obj) => { return obj != null ? QueriesSelected > 0 : false; });

            SegmentSelectAllCommand = new RelayCommand<object>((object obj) => { SelectAll(obj); },
                                                              canExecute: (object obj) => { if (obj == null) return false; int segmentsCount = _segments != null ? _segments.Count : 0; return SegmentsSelected < segmentsCount; });

            SegmentDeselectAllCommand = new RelayCommand<object>((object obj) => { DeselectAll(obj); },
                                                                 canExecute: (object obj) => { return obj != null ? SegmentsSelected > 0 : false; });
            UDVSelectAllCommand = new RelayCommand<object>((object obj) => { SelectAll(obj); },
                                                              canExecute: (object obj) => { if (obj == null) return false; int udvCount = _udvs != null ? _udvs.Count : 0; return UDVsSelected < udvCount; });

            UDVDeselectAllCommand = new RelayCommand<object>((object obj) => { DeselectAll(obj); },
                                                               canExecute: (object obj) => { return obj != null ? UDVsSelected > 0 : false; });

            // Filter-changed commands only capture their grid on first use; see the handlers
            // below.
            QueryFilterChangedCommand = new DelegateCommand(OnQueryFilterChangedCommand);

            SegmentFilterChangedCommand = new DelegateCommand(OnSegmentFilterChangedCommand);

            UDVFilterChangedCommand = new DelegateCommand(OnUDVFilterChangedCommand);

        }

        public RelayCommand<object> QuerySelectAllCommand { get; set; }

        public RelayCommand<object> QueryDeselectAllCommand { get; set; }

        public RelayCommand<object> SegmentSelectAllCommand { get; set; }

        public RelayCommand<object> SegmentDeselectAllCommand { get; set; }

        public RelayCommand<object> UDVSelectAllCommand { get; set; }

        public RelayCommand<object> UDVDeselectAllCommand { get; set; }

        public DelegateCommand QueryFilterChangedCommand { get; set; }

        public DelegateCommand SegmentFilterChangedCommand { get; set; }

        public DelegateCommand UDVFilterChangedCommand { get; set; }

        /// <summary>
        /// Setting a command property also raises change notices for the selection flags and
        /// re-queries every RelayCommand's CanExecute.
        /// </summary>
        public ICommand QuerySelectionChanged
        {
            get
            {
                return _querySelectionChanged;
            }
            set
            {
                _querySelectionChanged = value;
                PropagatePropertyChanged();
            }
        }

        /// <summary>
        /// Copies the grid's selection into the items: each query is flagged selected exactly when
        /// the grid's SelectedItems holds it, so rows the grid dropped are cleared too. The
        /// argument must be the SfDataGrid, as the cast throws for anything else. Reading Queries
        /// creates and loads the list if it does not exist yet.
        /// </summary>
        private void OnQuerySelectionChangedCommand(object obj)
        {
            // Skipped while SelectAll is still adding rows; the handler runs once after the last
            // row is added, when selectAll is false.
            if (Queries != null && !selectAll)
            {
                SfDataGrid grid = (SfDataGrid)obj;
                ObservableCollection<object> selectedItems = grid.SelectedItems;
                foreach (DatabaseUserDataItem item in Queries)
                {
                    // set wether the current item is selected or not
                    item.IsSelected = selectedItems.Contains(item);
                }

                // update viewmodel
                OnPropertyChanged("Queries");
            }
        }

        public ICommand SegmentSelectionChanged
        {
            get
            {
                return _segmentSelectionChanged;
            }
            set
            {
                _segmentSelectionChanged = value;
                PropagatePropertyChanged();
            }
        }

        /// <summary>
        /// Segment counterpart of the query handler: every segment's IsSelected is set from whether
        /// the grid's SelectedItems contains it.
        /// </summary>
        private void OnSegmentSelectionChangedCommand(object obj)
        {
            if (Segments != null && !selectAll)
            {
                SfDataGrid grid = (SfDataGrid)obj;
                ObservableCollection<object> selectedItems = grid.SelectedItems;
                foreach (DatabaseUserDataItem item in Segments)
                {
                    // set wether the current item is selected or not
                    item.IsSelected = selectedItems.Contains(item);
                }

                // update viewmodel
                OnPropertyChanged("Segments");
            }
        }

        public ICommand UDVSelectionChanged
        {
            get
            {
                return _udvSelectionChanged;
            }
            set
            {
                _udvSelectionChanged = value;
                PropagatePropertyChanged();
            }
        }

        /// <summary>
        /// UDV counterpart of the query handler; on a volume database the list is empty, so nothing
        /// changes beyond the notice.
        /// </summary>
        private void OnUDVSelectionChangedCommand(object obj)
        {
            if (UDVs != null && !selectAll)
            {
                SfDataGrid grid = (SfDataGrid)obj;
                ObservableCollection<object> selectedItems = grid.SelectedItems;
                foreach (DatabaseUserDataItem item in UDVs)
                {
                    // set wether the current item is selected or not
                    item.IsSelected = selectedItems.Contains(item);
                }

                // update viewmodel
                OnPropertyChanged("UDVs");
            }
        }

        public ICommand QueryFilterChanged
        {
            get
            {
                return _queryFilterChanged;
            }
            set
            {
                _queryFilterChanged = value;
                PropagatePropertyChanged();
            }
        }

        /// <summary>
        /// The filter-changed command is used only to learn which grid shows the queries; the first
        /// grid passed is kept and later calls do nothing.
        /// </summary>
        private void OnQueryFilterChangedCommand(object obj)
        {
            if(_queryDataGrid == null)
            {
                // init the grid so we can clear the filters when browsing files
                _queryDataGrid = (SfDataGrid)obj;
            }
        }

        public ICommand SegmentFilterChanged
        {
            get
            {
                return _segmentFilterChanged;
            }
            set
            {
                _segmentFilterChanged = value;
                PropagatePropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the first grid passed for segments so its filters can be cleared when the file
        /// changes.
        /// </summary>
        private void OnSegmentFilterChangedCommand(object obj)
        {
            if (_segmentDataGrid == null)
            {
                _segmentDataGrid = (SfDataGrid)obj;
            }
        }

        public ICommand UDVFilterChanged
        {
            get
            {
                return _udvFilterChanged;
            }
            set
            {
                _udvFilterChanged = value;
                PropagatePropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the first grid passed for UDVs so its filters can be cleared when the UDV file
        /// changes.
        /// </summary>
        private void OnUDVFilterChangedCommand(object obj)
        {
            if(_udvDataGrid == null)
            {
                _udvDataGrid = (SfDataGrid)obj;
            }
        }

        /// <summary>
        /// Adds every record of the grid's view to SelectedItems. The flag stays true for every
        /// record but the last, so if adding raises the selection-changed command, only the final
        /// addition copies the selection into the items. With 3 records the flag is true, true,
        /// then false.
        /// </summary>
        private void SelectAll(object obj)
        {
            SfDataGrid dataGrid = (SfDataGrid)obj;
            int count = dataGrid.View.Records.Count();
            int i = 0;
            foreach (Syncfusion.Data.RecordEntry record in dataGrid.View.Records)
            {
                ++i;
                selectAll = i != count;
                dataGrid.SelectedItems.Add(record.Data);
            }
            // Reset after the loop so later selection changes are handled, including when the view
            // has no records and the loop never runs.
            selectAll = false;
        }

        /// <summary>
        /// Clears the grid selection in one step; the flag is not set, so the selection-changed
        /// handler, if raised, marks every item unselected.
        /// </summary>
        private void DeselectAll(object obj)
        {
            SfDataGrid dataGrid = (SfDataGrid)obj;
            dataGrid.SelectedItems.Clear();
        }

        /// <summary>
        /// Hook that subclasses override to fill a list; the base does nothing, so the list stays
        /// empty.
        /// </summary>
        protected virtual void Load(UserDataType userDataType)
        {
            
        }

        /// <summary>
        /// Marks one kind of user data as failed and stopped. The backing list is set to null
        /// without a change notice, so the next read of its property builds a new list and loads it
        /// again.
        /// </summary>
        protected void UpdateMessages_OnActionFailed(UserDataType userDataType, string message)
        {
            switch(userDataType)
            {
                case UserDataType.Query: _queries = null; _queriesIsRunning = false; QueriesHasFailed = true;QueriesMessage = message;break;
                case UserDataType.Segment: _segments = null; _segmentsIsRunning = false; SegmentsHasFailed = true; SegmentsMessage = message; break;
                case UserDataType.UDV: _udvs = null; _udvsIsRunning = false; UDVsHasFailed = true; UDVsMessage = message;break;
            }
        }

        /// <summary>
        /// Marks one kind of user data as running and not failed, and shows the given progress
        /// message.
        /// </summary>
        protected void UpdateMessages(UserDataType userDataType, string message)
        {
            switch (userDataType)
            {
                case UserDataType.Query: _queriesIsRunning = true; QueriesHasFailed = false; QueriesMessage = message; break;
                case UserDataType.Segment: _segmentsIsRunning = true; SegmentsHasFailed = false; SegmentsMessage = message; break;
                case UserDataType.UDV: _udvsIsRunning = true; UDVsHasFailed = false; UDVsMessage = message; break;
            }
        }

        /// <summary>
        /// File-level counterparts: one clears the failure flag and sets the message, the other
        /// sets the flag with the message.
        /// </summary>
        protected void UpdateMessagesFile(FileType fileType, string message)
        {
            switch (fileType)
            {
                case FileType.QueriesAndSegments: QueriesAndSegmentsFileHasFailed = false; MessageForQueriesAndSegmentsFile = message; break;
                case FileType.UDVs: UdvsFileHasFailed = false; MessageForUDVsFile = message; break;
            }
        }

        protected void UpdateMessagesFile_OnActionFailed(FileType fileType, string message)
        {
            switch (fileType)
            {
                case FileType.QueriesAndSegments: QueriesAndSegmentsFileHasFailed = true; MessageForQueriesAndSegmentsFile = message;break;
                case FileType.UDVs: UdvsFileHasFailed = true; MessageForUDVsFile = message;break;
            }
        }

        /// <summary>
        /// Raised from the command setters to refresh the selection-dependent properties and every
        /// command's enabled state.
        /// </summary>
        protected void PropagatePropertyChanged()
        {
            OnPropertyChanged("QueriesOrSegmentsHasSelections");
            OnPropertyChanged("QueriesHasSelections");
            OnPropertyChanged("SegmentsHasSelections");
            OnPropertyChanged("UDVsHasSelections");
            RelayCommand.RaiseCanExecuteChanged();
        }

        protected abstract bool CanDoAction();

        protected abstract void DoAction();

        /// <summary>
        /// Enabled only after a queries-and-segments file name has been chosen; subclasses can
        /// override.
        /// </summary>
        protected virtual bool CanDoActionOnQueriesAndSegmentsFile()
        {
            return !string.IsNullOrEmpty(QueriesAndSegmentsFile);
        }

        protected virtual bool CanDoActionOnUDVsFile()
        {
            return !string.IsNullOrEmpty(UDVsFile);
        }

        protected abstract void ApplyActionConsequences(DatabaseStatus databaseStatus);
        protected abstract void InformAboutAction(DatabaseStatus databaseStatus);
        protected abstract void DoActionOnQueriesAndSegmentsFile();
        protected abstract void DoActionOnUDVsFile();

        /// <summary>
        /// Reading the public properties means a list that was never shown is created and loaded
        /// before the selection is read. An unknown type gives null.
        /// </summary>
        protected List<EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem> GetItemsForAction(UserDataType userDataType, bool delete = false)
        {
            switch (userDataType)
            {
                case UserDataType.Query: return IdentifyWhichItemToDoActionWith(userDataType, delete, Queries);
                case UserDataType.Segment: return IdentifyWhichItemToDoActionWith(userDataType, delete, Segments);
                case UserDataType.UDV: return IdentifyWhichItemToDoActionWith(userDataType, delete, UDVs);
            }

            return null;
        }

        protected List<EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem> IdentifyWhichItemToDoActionWith(UserDataType userDataType, bool delete, ObservableCollection<DatabaseUserDataItem> userDataItems)
        {
            // For UDVs outside a delete, a list where every item is selected gives null instead of
            // a list. Since All is true on an empty sequence, an empty UDV list also gives null,
            // so callers must tell null apart from an empty list.
            if(userDataType == UserDataType.UDV && !delete)
            {
                if(userDataItems.All(userData => userData.IsSelected == true))
                {
                    return null;
                }
            }

            // Otherwise returns the wrapped items of the selected rows in list order; with nothing
            // selected the list is empty, not null.
            return userDataItems.Where(userData => userData.IsSelected == true).Select(userData => userData.UserDataItem).ToList();
        }

        /// <summary>
        /// Refreshes both file lists together; the message argument is not read.
        /// </summary>
        private void ReloadLists(Message obj)
        {
            LoadQueriesAndSegmentsFiles();
            LoadUDVsFiles();
        }

        /// <summary>
        /// Remembers the current choice before the asynchronous fetch, so it can be set again once
        /// the list is rebuilt.
        /// </summary>
        protected void LoadQueriesAndSegmentsFiles()
        {
            string currentFile = QueriesAndSegmentsFile;

            // The continuation may run off the UI thread; reading Result waits for the task and
            // rethrows its error inside the continuation.
            _database.DataLayer.GetUserDataFilesAsync(UserDataType.Query, _database.Config.DatabaseInfo).ContinueWith(task =>
            {
                if (task.Result == null)
                {
                    // With no result the list is emptied and the earlier choice is not set again.
                    QueriesAndSegmentsFiles = new ObservableCollection<string>();
                }
                else
                {
                    QueriesAndSegmentsFiles = new ObservableCollection<string>(GetFileNameFromExportedUserData(task));
                    // Reassigning the file runs through the dispatcher and goes through the
                    // setter, so grid filters are cleared and the populate hook runs again even
                    // when the name is unchanged.
                    Application.Current.Dispatcher.Invoke(() => QueriesAndSegmentsFile = currentFile);
                }
            }); 
        }

        protected void LoadUDVsFiles()
        {
            // Same flow as the queries-and-segments list, fetched for the UDV kind and restoring
            // the UDV choice.
            string currentFile = UDVsFile;

            _database.DataLayer.GetUserDataFilesAsync(UserDataType.UDV, _database.Config.DatabaseInfo).ContinueWith(task =>
            {
                if (task.Result == null)
                {
                    UDVsFiles = new ObservableCollection<string>();
                }
                else
                {
                    UDVsFiles = new ObservableCollection<string>(GetFileNameFromExportedUserData(task));
                    Application.Current.Dispatcher.Invoke(() => UDVsFile = currentFile);
                }
            }); 
        }
        /// <summary>
        /// Strips directories from the returned paths and sorts names in descending order with the
        /// default string comparer, so "b.xml" comes before "a.xml". The sequence is lazy and is
        /// only evaluated when the collection is built from it.
        /// </summary>
        private static IOrderedEnumerable<string> GetFileNameFromExportedUserData(Task<List<string>> task)
        {
            return task.Result.Select(file =>
            {
                return Path.GetFileName(file);
            }).OrderByDescending(item => item);
        }

        /// <summary>
        /// Hooks called after a file is chosen; the base versions leave the lists unchanged.
        /// </summary>
        protected virtual void PopulateQueriesAndSegmentsWhenFileIsSelected()
        {
            
        }

        protected virtual void PopulateUDVsWhenFileIsSelected()
        {

        }

        /// <summary>
        /// Empties the three list messages but leaves the failed and running flags as they are.
        /// </summary>
        protected void ClearMessages()
        {
            QueriesMessage = string.Empty;
            SegmentsMessage = string.Empty;
            UDVsMessage = string.Empty;
        }
    }
}
