/*
 * Backs a window that lists stored segments and lets the user create, duplicate, edit, reorder,
 * execute and delete them, writing changes back through a segment manager. Get builds the view
 * model from a parameters object that carries the manager, database and session. The constructor
 * loads the list and may open a new segment prefilled with conditions. Each row is a
 * SegmentItemViewModel that holds a reference back to this class and a state (Added, Modified,
 * InDB, Deleted), and SaveSelectedSegment switches on that state. Bulk actions act on rows whose
 * IsSelected checkbox is ticked, while single-item actions use SelectedSegment.
 */
using EVVOTIA.V5.V5Monitor.Shared;
using Newtonsoft.Json;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Models;
using EVVOTIA.V5.Core.UI.Utility.Extensions;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UiServices = EVVOTIA.V5.Shared.UI.Styles.UtiHelper.UiServices;

namespace EVVOTIA.V5.Core.UI.Segmentation
{

    public class ManagerViewModel : ViewBaseModel<ManagerViewModel>
    {
        /// <summary>
        /// Backing list for the grid. Load replaces the whole collection instead of clearing it, so
        /// bindings receive a new instance through the Segments setter.
        /// </summary>
        private ObservableCollection<SegmentItemViewModel> _lstSegments ;
        private SegmentItemViewModel _segmentItemViewModel;
        private ISession _sessionObj;
        private ISubjectGroup _subjGrp;
        private ISegmentManager _segmentManager;
        /// <summary>
        /// Set when CreateSegment adds an unsaved row, and cleared by Load, by a successful Added
        /// save and by removing an unsaved row. While it is set, CanCreateSegment disables the
        /// create command.
        /// </summary>
        private bool _createdNewSegment;
        private SegmentType _segmentType;
        private string _statusMessage;
        private bool _isVolumes;
        IDatabase database ;
        /// <summary>
        /// Read from user settings at the end of the constructor, with 0 as the default. It is only
        /// passed along with the stats record sent on each save.
        /// </summary>
        int LicenceNumber = 0; 
        public ObservableCollection<SegmentItemViewModel> Segments
        {
            get { return _lstSegments; }
            set
            {
                _lstSegments = value;
                base.NotifyPropertyChanged("Segments");
            }
        }

        public SegmentItemViewModel SelectedSegment
        {
            get { return _segmentItemViewModel; }
            set
            {
                _segmentItemViewModel = value;
                // Setting null leaves SegmentType unchanged, so ApplyChanges keeps using the last
                // type that was picked or selected.
                if (value != null)
                    SegmentType = value.SegmentType;
                base.NotifyPropertyChanged("SelectedSegment");
            }
        }

        public SegmentType SegmentType
        {
            get { return _segmentType; }
            set
            {
                _segmentType = value;
                base.NotifyPropertyChanged("SegmentType");
            }
        }

        #region Commands

        public RelayCommand ExecuteAllCommand { get; set; }
        public RelayCommand ExecuteCommand { get; set; }
        public RelayCommand CreateCommand { get; set; }
        public RelayCommand DuplicateCommand { get; set; }
        public Syncfusion.Windows.Shared.DelegateCommand<object> DeleteCommand { get; set; }
        public RelayCommand CloseButton { get; set; }
        public RelayCommand ApplyCommand { get; set; }
        public RelayCommand SaveAllCommand { get; set; }
        public Syncfusion.Windows.Shared.DelegateCommand<object> DeleteSegmentsCommand { get; set; }

        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand MoveTopCommand { get; private set; }
        public RelayCommand MoveBottomCommand { get; private set; }
        

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagerViewModel"/> class.
        /// </summary>
        /// <param name="segmentMgrParam">The segment manager parameters.</param>
        private ManagerViewModel(SegmentManagerParameters segmentMgrParam)
        {
            // Commands are wired before any data is loaded. The move commands share CanMoveData,
            // so all four are enabled only while a row is focused.
            Segments = new ObservableCollection<SegmentItemViewModel>();

            ExecuteAllCommand = new RelayCommand(() => { ExecuteAll(); });
            ExecuteCommand = new RelayCommand(Execute, CanExecute);
              CreateCommand = new RelayCommand(CreateSegment, CanCreateSegment);
              DuplicateCommand = new RelayCommand(DuplicateSegment, CanDuplicateSegment);
            ApplyCommand = new RelayCommand(() => { ApplyChanges(); ; });
            SaveAllCommand = new RelayCommand(SaveAll, CanSaveAll);
            DeleteSegmentsCommand = new Syncfusion.Windows.Shared.DelegateCommand<object>(w => DeleteSegments(w));
            DeleteCommand = new Syncfusion.Windows.Shared.DelegateCommand<object>(w => DeleteSegment(w));
            CloseButton = new RelayCommand(() => { CloseButtonCommand(); });

            MoveUpCommand = new RelayCommand(MoveUpCommandData, CanMoveData);
            MoveDownCommand = new RelayCommand(MoveDownCommandData, CanMoveData);
            MoveTopCommand = new RelayCommand(MoveTopCommandData, CanMoveData);
            MoveBottomCommand = new RelayCommand(MoveBottomCommandData, CanMoveData);
            // The manager, database and session are stored before Load, which needs the manager,
            // session and subject group to build each row.
            _segmentManager = segmentMgrParam.SegmentMgr  ;
            _isVolumes = segmentMgrParam.Database.IsVolumes;
            database = segmentMgrParam.Database;
            _sessionObj = segmentMgrParam.Session;
            _subjGrp = _sessionObj.GetSubjectGroup();
            SegmentType = SegmentType.Runtime;
            StatusMessage = LanguageManager.GetLanguageString("KeyLoadingSegments");
            // Load has to run before the preload, because Load swaps in a new collection and
            // resets _createdNewSegment. In the other order, the prefilled segment would be thrown
            // away.
            Load();
            // A new segment is opened only when a conditions object is supplied and holds at least
            // one key.
            if (segmentMgrParam.Conditions != null && segmentMgrParam.Conditions.GetKeys().Count > 0)
                PreLoadNewSegmentWithConditions(segmentMgrParam.Conditions);
            StatusMessage = LanguageManager.GetLanguageString("KeySegmentsLoaded");
            //V5Monitor
            EVVOTIASettingsProvider _EVVOTIASettingsProvider = new EVVOTIASettingsProvider();
            LicenceNumber = _EVVOTIASettingsProvider.Query<int>(SourceSettings.User, "Licence Control", "LicenceNo", 0);

        }

        public bool CanSaveAll()
        {
            // Enables Save All when at least one row reports unsaved edits.
            return _lstSegments.Where(s => s.IsSegmentModified).ToList().Count() > 0;

        }

        /// <summary>
        /// Preloads the new segment with conditions from the SegmentPopup in Buildspec
        /// </summary>
        /// <param name="conditions">The conditions.</param>
        private void PreLoadNewSegmentWithConditions(IQueryProperty<ICondition> conditions)
        {
            // Uses the same path as the create command, so the prefilled row also sets
            // _createdNewSegment and blocks a second create.
            CreateSegment(conditions);
        }

        #region properties

        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                _statusMessage = value;
                base.NotifyPropertyChanged("StatusMessage");
            }
        }

        public string SubjectGroup
        {
            // Builds a heading from the translated database type, the translated country name and
            // the subject group code in parentheses. The session is asked for the subject group on
            // every read instead of using _subjGrp.
            get { return DatabaseTypeToTranslatedTextConverter.Translate(database.Type.ToString()) + " " + CountryEVVOTIACodeToTranslatedNameConverter.Translate(database.Country.EvvotiaCode) + " (" + _sessionObj.GetSubjectGroup().Code + ")"; }
        }

        public bool IsVolumesDB
        {
            get { return _isVolumes; }
        }
        #endregion

        private bool CanExecute()
        {
            return SelectedSegment != null;
        }

        private void DeleteSegment(object window)
        {
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyDeletingSegment"), SelectedSegment?.Name);
            // The status line is set before this check, with a null-safe name, so it changes even
            // when no row is focused.
            if (SelectedSegment != null)
            {
                if (StylesManager.ShowNotification((window as Window), (int)EnumMessage.MessageKeys.CONFIRM_DELETE_CONFIRMATION, new object[] { "Segment" }) == MessageBoxResult.Yes)
                {
                    // A row with SegmentID 0 has never been stored. Removing it frees the create
                    // command again. RemoveSegmentViewItem repeats the same check.
                    if (SelectedSegment.SegmentID == 0 && _createdNewSegment)
                    { _createdNewSegment = false; }
                    var name = SelectedSegment.Name;
                    RemoveSegmentViewItem(SelectedSegment);
                    StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyDeletedSegment"), name);
                }
            }
        }

        /// <summary>
        /// Gets the specified segment manager parameters.
        /// </summary>
        /// <param name="segmentMgrParam">The segment manager parameters.</param>
        /// <returns></returns>
        public static ManagerViewModel Get(SegmentManagerParameters segmentMgrParam)
        {
            // The constructor calls GetSubjectGroup on the session right away, so a missing
            // session returns null here instead of building an object.
            if (segmentMgrParam.Session != null)
                return new ManagerViewModel(segmentMgrParam);
            return null;
        }

        private void Load()
        {
            UiServices.SetBusyState();
            _createdNewSegment = false;
            // Wraps every segment the manager returns in a fresh row view model that points back
            // to this instance. Rows that exist only in the view, unsaved or with unsaved edits,
            // are not carried over.
            Segments = new ObservableCollection<SegmentItemViewModel>(_segmentManager.GetSegments().ToList().Select(item => new SegmentItemViewModel(item, _segmentManager, _sessionObj, _subjGrp, this))); ;
        }

        private void Execute()
        {
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyExecutingSegments"));
            UiServices.SetBusyState();
            // Runs every ticked row, not the focused one, even though CanExecute only checks
            // SelectedSegment. IsSelected is read through .Value, so every row needs a non-null
            // selection state.
            Segments.Where(s => s.IsSelected.Value).ToList().ForEach
                (segVM =>
                 {
                     segVM.ExecuteSegment();
                 });
            // Reloads after running so the rows show what the manager now holds.
            Load();
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeySegmentsExecuted"));
        }

        private void ExecuteAll()
        {
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyExecutingSegments"));
            UiServices.SetBusyState();
            Segments.ToList().ForEach
                (segVM =>
                {
                    // Same as Execute, but over every row regardless of its checkbox.
                    segVM.ExecuteSegment();
                });
            Load();
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeySegmentsExecuted"));

        }

        public bool CreatedNewSegment
        {
            get { return _createdNewSegment; }
        }
        private void CreateSegment()
        {
            CreateSegment(null);
        }

        /// <summary>
        /// Shared by the create command (through the parameterless overload, which matches
        /// RelayCommand's action signature) and by the conditions preload. The segment comes from
        /// the manager but is only stored when SaveSelectedSegment handles the Added state.
        /// </summary>
        private void CreateSegment(IQueryProperty<ICondition> conditions = null)
        {

            var segment = _segmentManager.CreateSegment();
            var SegVM = new SegmentItemViewModel(segment, _segmentManager, _sessionObj, _subjGrp, this);
            SegVM.segmentState = SegmentState.Added;
            SegVM.Name = "";
            SegVM.Description = "";
            SegVM.SegmentType = SegmentType.Runtime;
            SegVM.Type = LanguageManager.GetLanguageString("KeyRuntime");
            SegVM.SegmentQueries = new ObservableCollection<SegmentQueryViewModel>();
            // Builds one query from the supplied conditions. Each key/value pair is copied into
            // the query's conditions, and the display list is then rebuilt from what the query
            // holds.
            if (conditions != null)
            {
                var q = new SegmentQueryViewModel(segment.CreateSegmentQuery());
                foreach (var kvp in conditions.ToEnumerable())
                    q.SegmentQuery.Conditions.Add(kvp.Key, kvp.Value);
                q.ConditionsDisplay = new ObservableCollection<SegmentConditionDisplayViewModel>(q.SegmentQuery.Conditions.ToEnumerable().Select(item => new SegmentConditionDisplayViewModel(item)));
                SegVM.SegmentQueries.Add(q);
                SegVM.HideFirstOperators();
            }
            // The new row goes to the top of the grid and takes focus, so the editor shows it
            // right away.
            Segments.Insert(0, SegVM);
            SelectedSegment = SegVM;
            _createdNewSegment = true;
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyCreatedNewSegment"));
        }

        private bool CanCreateSegment()
        {
            return !_createdNewSegment;
        }

        private bool CanDuplicateSegment()
        {
            // Only stored segments (non-zero ID) can be duplicated.
            return SelectedSegment != null && SelectedSegment.SegmentID != 0;
        }

        private void DuplicateSegment()
        {
            if (SelectedSegment != null && _segmentManager != null)
            {
                var segment = _segmentManager.CreateSegment();
                var SegVM = new SegmentItemViewModel(segment, _segmentManager, _sessionObj, _subjGrp, this);
                SegVM.segmentState = SegmentState.Added;
                SegVM.Name = "";
                SegVM.Description = SelectedSegment.Description;
                SegVM.SegmentType = SelectedSegment.SegmentType;
                // Here the type label is the enum name, whereas CreateSegment uses a language
                // string. The name is left blank, so a save asks for one.
                SegVM.Type = SelectedSegment.SegmentType.ToString();
                // Each query is copied through Duplicate instead of shared, and the copy is marked
                // Added. _createdNewSegment is not set on this path, so create stays available.
                SegVM.SegmentQueries = new ObservableCollection<SegmentQueryViewModel>(SelectedSegment.SegmentQueries.Select(item => item.Duplicate()));
                SegVM.HideFirstOperators();
                Segments.Insert(0, SegVM);
                SelectedSegment = SegVM;
                StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyDuplicatedSegment"));
            }
        }

        private void ApplyChanges()
        {
            bool bSuccess = false;
            // Stamps the manager's current SegmentType on every ticked row. Only rows that have at
            // least one query are saved straight away.
            Segments.Where(s => s.IsSelected.Value).ToList().ForEach
                    (segVM =>
                    {
                        segVM.SegmentType = _segmentType;
                        if (segVM.SegmentQueries.Count() > 0)
                        {
                            segVM.SaveSegment();
                            bSuccess = true;
                        }
                    });

            // The status changes only if at least one row was saved. Ticked rows without queries
            // get the new type in the view only.
            if (bSuccess)
                StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyAppliedSegmentType"), _segmentType.ToString());
            // Raises a change for that property name so any binding on a row's status colour reads
            // it again.
            base.NotifyPropertyChanged("SegmentStatusFillColour");
        }

        /// <summary>
        /// Deletes the selected segments.
        /// </summary>
        /// <param name="window">The owner window.</param>
        private void DeleteSegments(object window)
        {
            // Nothing is removed, and no prompt is shown, when there is no manager. The status
            // message below is set in every case.
            if (_segmentManager != null)
            {
                if (StylesManager.ShowNotification((window as Window), (int)EnumMessage.MessageKeys.CONFIRM_DELETE_CONFIRMATION, new object[] { "Segments" }) == MessageBoxResult.Yes)
                {
                    // The ToList snapshot is needed because RemoveSegmentViewItem removes from
                    // Segments while this loop runs.
                    Segments.Where(s => s.IsSelected.Value).ToList().ForEach
                       (segVM =>
                       {
                           RemoveSegmentViewItem(segVM);
                       });
                }
            }
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyDeletedSelectedSegments"));

        }

        /// <summary>
        /// Removes the segment view item.
        /// </summary>
        /// <param name="segItemVM">The seg item vm.</param>
        public void RemoveSegmentViewItem(SegmentItemViewModel segItemVM)
        {
            // Removing the one unsaved created row lets the create command run again.
            if (segItemVM.SegmentID == 0 && _createdNewSegment == true)
            { _createdNewSegment = false; }

            // Only stored segments are deleted through the manager. Unsaved rows are just dropped
            // from the grid.
            if (segItemVM.SegmentID != 0)
                _segmentManager.DeleteSegment(segItemVM.SegmentID);
            Segments.Remove(segItemVM);


        }

        public void SaveAll()
        {
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeySavingSegments"));
            UiServices.SetBusyState();
            // The snapshot lets SaveSelectedSegment remove rows (when overwriting a duplicate
            // name) without breaking this loop. The first false result stops the loop and skips
            // the reload, leaving unsaved rows and their edits on screen.
            foreach (var item in Segments.Where(s => s.IsSegmentModified).ToList())
                if (!SaveSelectedSegment(item)) return;
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeyLoadingRefreshingSegments"));
            Load();
        }

        /// <summary>
        /// Persists one row according to its segmentState and returns false when it could not be
        /// stored, which stops SaveAll. A usage record is sent before any checks, so it goes out
        /// even for rows that need no save.
        /// </summary>
        public bool SaveSelectedSegment(SegmentItemViewModel selectedSegmentVM)
        {
            bool bResult = false;

            //V5Monitor
            SegmentManagerStatsInfo segmentManagerStatsInfo = new SegmentManagerStatsInfo()
            {
                Database = database.Code,
                Key = "SaveSegment"
            };
            var content = JsonConvert.SerializeObject(segmentManagerStatsInfo);
            Client.AddStatsWCF(LicenceNumber, segmentManagerStatsInfo.Key, content, "127.0.0.1");

            switch (selectedSegmentVM.segmentState)
            {
                // An Added row with no name shows a prompt and focuses the row. bResult stays
                // false, so SaveAll stops there.
                case SegmentState.Added:
                    //check name provided
                    if (string.IsNullOrEmpty(selectedSegmentVM.Name))
                    {
                        StylesManager.ShowNotification(null, (int)EnumMessage.MessageKeys.KEY_UTILITIES_SEGMENTATION_PLEASE_ENTER_NAME);
                        SelectedSegment = selectedSegmentVM;
                    }
                    else
                    {   //check name existing
                        // Name clash is checked against other rows in the grid. The match excludes
                        // rows with the same SegmentID, so a row is never compared against itself.
                        if (Segments.FirstOrDefault(s => s.Name == selectedSegmentVM.Name && s.SegmentID != selectedSegmentVM.SegmentID) != null)
                        {
                            if (StylesManager.ShowNotification(null, (int)EnumMessage.MessageKeys.KEY_SEG_NAME_EXISTS) == MessageBoxResult.Yes)
                            {
                                var existingSegment = Segments.FirstOrDefault(s => s.Name == selectedSegmentVM.Name && s.SegmentID != selectedSegmentVM.SegmentID);
                                _segmentManager.DeleteSegment(existingSegment.SegmentID);
                                Segments.Remove(existingSegment);
                            }
                            else
                            {
                                // Declining the overwrite returns true without saving and without
                                // the status update, so SaveAll goes on to the next row.
                                return true;
                            }
                        }

                        // A new manager segment is filled from the row instead of using the one
                        // created when the row was added. Its queries are cleared first so only
                        // the row's queries end up in it.
                        var segment = _segmentManager.CreateSegment();
                        segment.Name = selectedSegmentVM.Name;
                        segment.Description = selectedSegmentVM.Description;
                        segment.Type = selectedSegmentVM.SegmentType;
                        segment.SegmentQueries.Clear();

                        foreach (var query in selectedSegmentVM.SegmentQueries)
                        {
                            ISegmentQuery sQry = query.SegmentQuery;
                            segment.SegmentQueries.Add(sQry);
                        }
                        segment.Save();

                        // A non-zero Id after Save is taken as proof the segment was stored. Only
                        // then are the row's query and condition flags cleared and its state set
                        // to InDB.
                        if (segment.Id != 0)
                        {
                            bResult = true;
                            selectedSegmentVM.SegmentQueries.ToList().ForEach(sq => sq.IsModified = false);
                            selectedSegmentVM.SegmentQueryConditionsModified = false;
                            selectedSegmentVM.segmentState = SegmentState.InDB;
                        }
                        else
                            bResult = false;
                        // Cleared whether or not the save produced an Id, and the row is linked to
                        // the new segment in both cases.
                        _createdNewSegment = false;
                        selectedSegmentVM.SegmentInDB = segment;
                    }
                    break;

                case SegmentState.Modified:

                    // A Modified row must still exist in the manager. If it does not, the result
                    // is false and SaveAll stops.
                    var segInDB = _segmentManager.GetSegment(selectedSegmentVM.SegmentID);
                    if (segInDB == null)
                    {
                       bResult = false;
                       break;
                    }

                    // Unlike the Added case, the name clash is checked against the manager's
                    // stored segments, again excluding this row's own ID.
                    var existingSegment2 = _segmentManager.GetSegments().FirstOrDefault(s => s.Name == selectedSegmentVM.Name && s.Id != selectedSegmentVM.SegmentID);
                    if (existingSegment2 != null)
                    {
                        if (StylesManager.ShowNotification(null, (int)EnumMessage.MessageKeys.KEY_SEG_NAME_EXISTS) == MessageBoxResult.Yes)
                        {
                            _segmentManager.DeleteSegment(existingSegment2.Id);
                            Segments.Remove(Segments.First(s => s.Name == selectedSegmentVM.Name && s.SegmentID == existingSegment2.Id));
                        }
                        else
                        {
                            // As in the Added case, declining returns true and leaves the row
                            // unsaved.
                            return true;
                        }
                    }

                    segInDB.Name = selectedSegmentVM.Name;
                    segInDB.Description = selectedSegmentVM.Description;
                    segInDB.Type = selectedSegmentVM.SegmentType;
                    // The stored queries are replaced wholesale by the row's queries. The segment
                    // is saved only if at least one query results; otherwise bResult stays false
                    // and the row stays Modified.
                    segInDB.SegmentQueries.Clear();

                    //populate 
                    foreach (var query in selectedSegmentVM.SegmentQueries)
                    {
                        ISegmentQuery sQry = query.SegmentQuery;
                        segInDB.SegmentQueries.Add(sQry);
                    }
                    //save only when there exists queries in segment.
                    if (segInDB.SegmentQueries.Count() > 0)
                    {
                        segInDB.Save();
                        bResult = true;
                        selectedSegmentVM.SegmentQueries.ToList().ForEach(sq => sq.IsModified = false);
                        selectedSegmentVM.segmentState = SegmentState.InDB;
                        selectedSegmentVM.SegmentQueryConditionsModified = false;
                        // The segment is fetched again after saving, so the row keeps the
                        // manager's current copy.
                        segInDB = _segmentManager.GetSegment(selectedSegmentVM.SegmentID);
                        selectedSegmentVM.SegmentInDB = segInDB;
                    }
                    break;

                // Deleted rows need no write here and count as success.
                case SegmentState.Deleted:
                    bResult = true;
                    break;

                // Rows already in the database, and any other state, count as saved without
                // touching the manager.
                case SegmentState.InDB:
                default:
                    bResult = true;
                    break;

            }
            // Reached by every path except the two overwrite refusals, including failed saves.
            StatusMessage = string.Format(LanguageManager.GetLanguageString("KeySavedSegment"), selectedSegmentVM.Name);
            return bResult;
        }
        /// <summary>
        /// The move commands need a focused row, but the moves themselves use the ticked rows.
        /// </summary>
        protected virtual bool CanMoveData()
        {
            if (SelectedSegment == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Function for the selected segments in the grid
        /// </summary>       
        /// <returns>Return list of int of the selected segments in the gird</returns>
        private List<int> SelectedSegments()
        {
            // Collects the grid positions of ticked rows in ascending order. For example, ticks on
            // rows 1 and 3 of five give [1, 3].
            List<int> selectedSegments = new List<int>();
            int count = 0;
            foreach (SegmentItemViewModel segment in Segments)
            {
                if (segment.IsSelected.Value)
                {
                    selectedSegments.Add(count);
                }
                count++;
            }
            return selectedSegments;
        }
        /// <summary>
        /// Function for the selected segments Names in the grid
        /// </summary>       
        /// <returns>Return list of string of the selected segments names in the gird</returns>
        private List<string> SelectedSegmentNames()
        {
            // Names are collected so the ticks can be put back after reordering. Rows that share a
            // name are re-ticked together.
            List<string> SegmentNames = new List<string>();
            foreach (SegmentItemViewModel segment in Segments)
            {
                if (segment.IsSelected.Value)
                {
                    SegmentNames.Add(segment.Name);
                }
            }
            return SegmentNames;
        }
        /// <summary>
        /// Function for the Moving Up segments in the grid
        /// </summary>       
        private void MoveUpCommandData()
        {
            var indexesToMove = SelectedSegments();
            // Nothing moves if the top row is ticked, since it has no room to go up.
            if (indexesToMove.Contains(0))
                return;
            List<string> lstSegNames = SelectedSegmentNames();
            // Ascending order lets the upper rows move first. With ticks at [2, 4], row 2 goes to
            // 1 before row 4 goes to 3, so neither move lands on another ticked row.
            indexesToMove.Sort();
            foreach (int index in indexesToMove)
            {
                Segments.Rotate(Segments[index], -1);
            }
            // All ticks are cleared, then set again by name on the rows' new positions.
            Segments.ToList().ForEach(q => { q.IsSelected = false; });
            Segments.Where(s => lstSegNames.Contains(s.Name)).ToList().ForEach(q => { q.IsSelected = true; });

        }
        /// <summary>
        /// Function for the Moving down segments in the grid
        /// </summary>       
        private void MoveDownCommandData()
        {
            var indexesToMove = SelectedSegments();
            // Nothing moves if the last row is ticked.
            if (indexesToMove.Contains(Segments.Count - 1))
                return;
            List<string> lstSegNames = SelectedSegmentNames();
            indexesToMove.Sort();
            // Descending order moves the lowest row first. With ticks at [1, 3], row 3 goes to 4
            // before row 1 goes to 2.
            indexesToMove.Reverse();
            foreach (int index in indexesToMove)
            {
                Segments.Rotate(Segments[index], +1);
            }
            Segments.ToList().ForEach(q => { q.IsSelected = false; });
            Segments.Where(s => lstSegNames.Contains(s.Name)).ToList().ForEach(q => { q.IsSelected = true; });
        }
        /// <summary>
        /// Function for the Moving Tops segments in the gird
        /// </summary>        
        private void MoveTopCommandData()
        {
            var indexesToMove = SelectedSegments();
            List<string> lstSegNames = SelectedSegmentNames();
            indexesToMove.Sort();
            // Indexes are handled from the bottom up. Each row sent to the top pushes the
            // remaining ticked rows one place down, which the lookup makes up for with count. For
            // [2, 5], the lookups are Segments[5] and then Segments[3].
            indexesToMove.Reverse();
            int count = 0;
            foreach (int index in indexesToMove)
            {
                Segments.Rotate(Segments[index + count], 0);
                count++;
            }
            Segments.ToList().ForEach(q => { q.IsSelected = false; });
            Segments.Where(s => lstSegNames.Contains(s.Name)).ToList().ForEach(q => { q.IsSelected = true; });
        }
        /// <summary>
        /// Funcation for the Moving Bottom Segments in the grid
        /// </summary>        
        private void MoveBottomCommandData()
        {
            var indexesToMove = SelectedSegments();
            List<string> lstSegNames = SelectedSegmentNames();
            indexesToMove.Sort();
            int count = 0;
            foreach (int index in indexesToMove)
            {
                // Indexes are handled from the top down. Each row sent to the bottom pulls the
                // remaining ticked rows one place up, which the lookup makes up for by subtracting
                // count. For [2, 5], the lookups are Segments[2] and then Segments[4].
                Segments.Rotate(Segments[index - count], Segments.Count);
                count++;
            }
            Segments.ToList().ForEach(q => { q.IsSelected = false; });
            Segments.Where(s => lstSegNames.Contains(s.Name)).ToList().ForEach(q => { q.IsSelected = true; });
        }


        private void CloseButtonCommand()
        {
            // Passes no window, so the unsaved-changes prompt in ExecuteCancelCommand has no
            // owner.
            ExecuteCancelCommand(null);
        }

        protected override void ExecuteCancelCommand(object parameter)
        {

            // When any row has unsaved edits, the user is asked first. Only a No answer keeps the
            // window open. Any other answer, or having no edits, goes on to the base cancel
            // handling.
            var _segmentsModified = Segments.Where(seg => seg.IsSegmentModified == true).ToList();
            if (_segmentsModified != null && _segmentsModified.Count() > 0)
            {
                var _changesfound = StylesManager.ShowNotification(parameter as Window, Tag: 61056, titleAddOn: "");

                if (_changesfound == MessageBoxResult.No)
                {
                    return;
                }
            }
            base.ExecuteCancelCommand(parameter);
        }
    }
}
