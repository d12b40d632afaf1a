/*
 * Backs a dialog that edits one database's update settings held by a DatabaseViewModel. Simple
 * options go straight through to that object, while the install and download schedule lists are
 * edited in local collections and written back only when the save command runs. The mode map is
 * the same dictionary the data object holds, so mode changes reach it at once. Cancel puts back a
 * snapshot of the two modes taken in the constructor. One schedule list is shown at a time, chosen
 * by ScheduleTypeDisplayed and applied by the flip command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.DataUpdate.UI.Enums;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.Model;




namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
   public class DatabasePropertyEditorViewModel : ObservableObject
    {
        #region Delegate / Variables / Bound properties
        private DatabaseViewModel _data;
        /// <summary>
        /// Hash code of this editor, written to the log and stamped as ParentHashCode on every
        /// schedule passed through CopySchedules.
        /// </summary>
        private int _hashCode;
        /// <summary>
        /// Left at the default Visibility value, which is Visible, so the install caption starts
        /// shown and the download caption hidden, matching the INSTALL start value below.
        /// </summary>
        Visibility _updateModeInstallText;
        Visibility _updateModeDownloadText = Visibility.Hidden;
        Visibility _applyVolumesVisibility = Visibility.Hidden;
        Visibility _showErrorW = Visibility.Hidden;
        /// <summary>
        /// After construction this refers to the data object's own dictionary, not a copy, so
        /// writes here change the stored modes before any save.
        /// </summary>
        public Dictionary<ScheduleType, ScheduleMode> mapScheduleTypeMode = new Dictionary<ScheduleType, ScheduleMode>();
        /// <summary>
        /// Separate dictionary holding copies of the two mode values as they were when the editor
        /// opened; cancel hands it back to the data object.
        /// </summary>
        Dictionary<ScheduleType, ScheduleMode> mapScheduleTypeMode_BeforeChange = new Dictionary<ScheduleType, ScheduleMode>();
        public string _applyVolumeForeground;


       
        /// <summary>
        /// The data for the schedules that will appear in the contextmenu
        /// </summary>
        private ScheduleType _scheduleTypeDisplayed = ScheduleType.INSTALL;
        /// <summary>
        /// The collection bound to the visible list; within this class it is only ever assigned one
        /// of the two working lists below.
        /// </summary>
        private ObservableCollection<ScheduleViewModel> _schedules;
        private bool _isScheduleListEnabled;
        private ScheduleMode _scheduleFrequencyMode;
        /// <summary>
        /// Working lists for install and download. They hold the same schedule objects as the data
        /// lists, but adding or removing here does not touch the data lists until save.
        /// </summary>
        private ObservableCollection<ScheduleViewModel> _installSchedules = new ObservableCollection<ScheduleViewModel>();
        private ObservableCollection<ScheduleViewModel> _downloadSchedules = new ObservableCollection<ScheduleViewModel>();
        DelegateCommand _cancelDBPropertiesChangesCommand;
        DelegateCommand _saveDBPropertiesChangesCommand;
        DelegateCommand flipScheduleCommand;
        DelegateCommand _scheduleModeCommand;
        DelegateCommand addScheduleCommand;

        #endregion

        #region Constructors
        /// <summary>
        /// Both schedule types must have an entry in the data object's mode map, since the
        /// dictionary indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        public DatabasePropertyEditorViewModel(DatabaseViewModel data)
        {
            _hashCode = this.GetHashCode();

            App.Logger.Info("DatabasePropertyEditorViewModel() - _hashCode : " + _hashCode + ". Country: " + data.Country);
            App.Logger.Info("DatabasePropertyEditorViewModel() - ScheduleTypeDisplayed: " + this.ScheduleTypeDisplayed + ". Country: " + data.Country);

            this._data = data;

            // From here on the editor and the data object use one dictionary, so
            // ScheduleFrequencyMode and SetScheduleMode write straight into the stored map.
            this.mapScheduleTypeMode = this._data._mapScheduleTypeMode;
            this._scheduleFrequencyMode = this._data._mapScheduleTypeMode[this._scheduleTypeDisplayed];

            
            // Copies the values rather than the dictionary, so later changes through
            // mapScheduleTypeMode leave this snapshot intact.
            this.mapScheduleTypeMode_BeforeChange[ScheduleType.DOWNLOAD] = this._data._mapScheduleTypeMode[ScheduleType.DOWNLOAD];
            this.mapScheduleTypeMode_BeforeChange[ScheduleType.INSTALL] = this._data._mapScheduleTypeMode[ScheduleType.INSTALL];

            if (ScheduleMode.SCHEDULE == this.ScheduleFrequencyMode)
            {
                _isScheduleListEnabled = true;
            }
            else
            {
                _isScheduleListEnabled = false;
            }

            // The copied schedules are the same objects as in the data lists, each now stamped
            // with this editor's hash code.
            CopySchedules(this._data.LSTSchedulesInstall, this._installSchedules);
            CopySchedules(this._data.LSTSchedulesDownload, this._downloadSchedules);

            // Gives every existing schedule this editor's delete callback; ToList is used only to
            // reach List.ForEach, and the collections themselves are not changed.
            this._installSchedules.ToList().ForEach(s => s.DeleteSchedule = DeleteScheduleEntry);
            this._downloadSchedules.ToList().ForEach(s => s.DeleteSchedule = DeleteScheduleEntry);

            // The type field starts as INSTALL, so the install list is shown first; the download
            // branch applies only if that start value differs.
            if (_scheduleTypeDisplayed == ScheduleType.INSTALL)
            {
                _schedules = this._installSchedules;
            }
            else if (_scheduleTypeDisplayed == ScheduleType.DOWNLOAD)
            {
                _schedules = this._downloadSchedules;
            }

            // The apply-volumes option is shown only for LITE databases; any other type hides it.
            if (DatabaseType.LITE == this._data.Config.DatabaseInfo.Type)
                this.ApplyVolumesVisibility = Visibility.Visible;
            else
                this.ApplyVolumesVisibility = Visibility.Hidden;

            
           
        }

        #endregion

        #region Properties

        public Visibility ApplyVolumesVisibility
        {
            get { return _applyVolumesVisibility; }
            set { _applyVolumesVisibility = value; RaisePropertyChanged("ApplyVolumesVisibility"); }
        }

        /// <summary>
        /// Writes go straight to the data object, before any save. Raising PreMarkDisplay as well
        /// keeps the Yes/No text in step with the flag, and the other flag properties below follow
        /// the same pattern.
        /// </summary>
        public bool PreMark
        {
            get { return this._data.PreMark; }
            set
            {
                this._data.PreMark = value;
                RaisePropertyChanged("PreMark");
                RaisePropertyChanged("PreMarkDisplay");
                 
            }
        }
        /// <summary>
        /// Maps the flag to the localized KeyNo or KeyYes text; the other Display properties do the
        /// same for their flags.
        /// </summary>
        public string PreMarkDisplay
        {
            get
            {
                
                if (PreMark == false)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                else
                {
                    return LanguageManager.GetLanguageString("KeyYes");
                }
            }
            
        }

        public bool ArchiveFiles
        {
            get { return this._data.ArchiveFiles; }
            set
            {
                this._data.ArchiveFiles = value;
                RaisePropertyChanged("ArchiveFiles");
                RaisePropertyChanged("ArchiveFilesDisplay");
            }
        }
        public string ArchiveFilesDisplay
        {
            get
            {
                if (ArchiveFiles == false)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                else
                {
                    return LanguageManager.GetLanguageString("KeyYes");
                }
            }
        }

        public bool UseWeeklyDBUpdate
        {
            get { return this._data.UseWeeklyDBUpdate; }
            set
            {
                this._data.UseWeeklyDBUpdate = value;
                RaisePropertyChanged("UseWeeklyDBUpdate");
                RaisePropertyChanged("UseWeeklyDBUpdateDisplay");
            }
        }

        public string UseWeeklyDBUpdateDisplay
        {
            get
            {
                if (UseWeeklyDBUpdate == false)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                else
                {
                    return LanguageManager.GetLanguageString("KeyYes");
                }
            }
           
        }
        

        public bool DBOnly
        {
            get { return this._data.DBOnly; }
            set
            {
                this._data.DBOnly = value;
                RaisePropertyChanged("DBOnly");
                RaisePropertyChanged("DBOnlyDisplay");
            }
        }
        public string DBOnlyDisplay
        {
            get
            {
                if (DBOnly == false)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                else
                {
                    return LanguageManager.GetLanguageString("KeyYes");
                }
            }
        }

        public bool ApplyVolumes
        {
            get { return this._data.ApplyVolumes; }
            set
            {
                this._data.ApplyVolumes = value;
                RaisePropertyChanged("ApplyVolumes");
                RaisePropertyChanged("ApplyVolumesDisplay");
            }
        }
        public string ApplyVolumesDisplay
        {
            get
            {
                if (ApplyVolumes == false)
                {
                    return LanguageManager.GetLanguageString("KeyNo");
                }
                else
                {
                    return LanguageManager.GetLanguageString("KeyYes");
                }
            }
        }
        /// <summary>
        /// Unlike the other flags, this one has no Yes/No text, so only its own change is raised.
        /// </summary>
        public bool IsVolumeDB
        {
            get { return this._data.IsVolumeDB; }
            set
            {
                this._data.IsVolumeDB = value;
                RaisePropertyChanged("IsVolumeDB");
            }
        }

        /// <summary>
        /// Made visible by AddScheduleEntry when a duplicate is rejected, and hidden again on the
        /// next accepted add.
        /// </summary>
        public Visibility ShowErrorW
        {
            get
            { return _showErrorW; }
            set
            { _showErrorW = value; RaisePropertyChanged("ShowErrorW"); }
        }


        public string ApplyVolumeForeground
        {
            get { return _applyVolumeForeground; }
            set { _applyVolumeForeground = value; RaisePropertyChanged("ApplyVolumeForeground"); }
        }
        public ObservableCollection<string> ResearchLevels
        {
            get { return this._data.ResearchLevels; }
            set { this._data.ResearchLevels = value; RaisePropertyChanged("ResearchLevels"); }
        }
        public string SelectedResearchLevel
        {
            get { return this._data.SelectedResearchLevel; }
            set
            {
                this._data.SelectedResearchLevel = value;
                RaisePropertyChanged("SelectedResearchLevel");
            }
        }
        /// <summary>
        /// Read-only here: the code cannot be changed from this editor.
        /// </summary>
        public string DBCode
        {
            get { return this._data.DBCode; }
        }
        public string Description
        {
            get { return this._data.Description; }
            set
            {
                this._data.Description = value;
                RaisePropertyChanged("Description");
            }
        }
        /// <summary>
        /// Also raises Priority so a binding to the data object's Priority string refreshes
        /// together with the level.
        /// </summary>
        public SchedulePriority DBSchedulePriority
        {
            get { return this._data.DBSchedulePriority; }
            set { this._data.DBSchedulePriority = value; RaisePropertyChanged("DBSchedulePriority"); RaisePropertyChanged("Priority"); }
        }
        public string Priority
        {
            get { return this._data.Priority; }
        }

       
        public ObservableCollection<ScheduleViewModel> Schedules
        {
            get { return this._schedules; }
            set { this._schedules = value; RaisePropertyChanged("Schedules"); }
        }

        public bool IsScheduleListEnabled
        {
            get { return this._isScheduleListEnabled; }
            set { this._isScheduleListEnabled = value; RaisePropertyChanged("IsScheduleListEnabled"); }
        }

        /// <summary>
        /// Only records the type here and on the data object; the shown list, captions and mode
        /// change when FlipSchedule runs.
        /// </summary>
        public ScheduleType ScheduleTypeDisplayed
        {
            get { return _scheduleTypeDisplayed; }
            set
            {
                this._scheduleTypeDisplayed = value;
                this._data.ScheduledDisplayed = value;
                RaisePropertyChanged("ScheduleTypeDisplayed");
            }
        }
        /// <summary>
        /// Besides storing the mode, the setter re-evaluates the add command, enables the list only
        /// for SCHEDULE and stores the mode in the shared map. For example, with INSTALL displayed,
        /// choosing a non-SCHEDULE mode disables the list, greys out adding and writes that mode to
        /// the map's INSTALL entry.
        /// </summary>
        public ScheduleMode ScheduleFrequencyMode
        {
            get { return this._scheduleFrequencyMode; }
            set
            {
                this._scheduleFrequencyMode = value;
                RaisePropertyChanged("ScheduleFrequencyMode");
                // The command getter creates the command on first use, so this call works even if
                // the view has not bound it yet.
                this.AddScheduleCommand.RaiseCanExecuteChanged();
                if (ScheduleMode.SCHEDULE == value)
                {
                    this.IsScheduleListEnabled = true;
                }
                else
                {
                    this.IsScheduleListEnabled = false;
                }
                // Keyed by the type currently displayed, so the type must be set before the mode
                // for the value to land on the right entry.
                mapScheduleTypeMode[this._scheduleTypeDisplayed] = value;
            }
        }

        public Visibility UpdateModeInstallText
        {
            get { return _updateModeInstallText; }
            set { _updateModeInstallText = value; RaisePropertyChanged("UpdateModeInstallText"); }
        }

        public Visibility UpdateModeDownloadText
        {
            get { return _updateModeDownloadText; }
            set { _updateModeDownloadText = value; RaisePropertyChanged("UpdateModeDownloadText"); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Return if database is allowed for editing or not
        /// </summary>
        public bool IsDatabaseEditable
        {
            // Editing is allowed only while the data object reports updates available.
            get
            {
                return this._data.UpdatesAvailable;
            }
        }
        /// <summary>
        /// Relegated to the view to compute the modifications done on the database properties
        /// </summary>
        /// <param name="schedule"></param>
        public void AddScheduleEntry(ScheduleViewModel schedule)
        {
            // Callback handed to the schedule editor. The new entry goes into the working list of
            // the displayed type unless that list already holds one with equal Start and End. In
            // that case the error marker is shown and nothing is added, so a second entry matching
            // an existing start and end leaves the count unchanged.
            App.Logger.Info("DatabasePropertyEditorViewModel.AddScheduleEntry() - Schedule: " + schedule.ScheduleText + " - Country: " + this._data.Country);

            // Hooked before the duplicate check, so even a rejected schedule holds the delete
            // callback.
            schedule.DeleteSchedule = DeleteScheduleEntry;
            if (ScheduleTypeDisplayed == ScheduleType.DOWNLOAD)
            {
                if (!this._downloadSchedules.Any(i => (i.Start == schedule.Start && i.End == schedule.End)))
                {
                    ShowErrorW = Visibility.Hidden;
                    this._downloadSchedules.Add(schedule);

                }
                else
                {
                    //if code arrives, it means schedule with same start and end in download
                    ShowErrorW = Visibility.Visible;

                }
                // Reassigning the same collection raises Schedules so the view refreshes its
                // binding.
                this.Schedules = this._downloadSchedules;
            }
            else if (ScheduleType.INSTALL == ScheduleTypeDisplayed)
            {
                if (!this._installSchedules.Any(i => (i.Start == schedule.Start && i.End == schedule.End)))
                {
                    ShowErrorW = Visibility.Hidden;
                    this._installSchedules.Add(schedule);
                }
                else
                {
                    //if code arrives, it means schedule with same start and end in installation
                    ShowErrorW = Visibility.Visible;

                }
                this.Schedules = this._installSchedules;
            }
        }
        /// <summary>
        ///  Internal method used to delete a schedule
        /// </summary>
        /// <param name="schedule"></param>
        private void DeleteScheduleEntry(ScheduleViewModel schedule)
        {
            // Removes from the working list of the displayed type, so it relies on the schedule
            // belonging to that list; removing an item that is not there leaves the list
            // unchanged.
            schedule.DeleteSchedule = null; // unregister

            if (ScheduleTypeDisplayed == ScheduleType.DOWNLOAD)
            {
                this._downloadSchedules.Remove(schedule);
                this.Schedules = this._downloadSchedules;
            }
            else if (ScheduleType.INSTALL == ScheduleTypeDisplayed)
            {
                this._installSchedules.Remove(schedule);
                this.Schedules = this._installSchedules;
            }
            // Removing the last entry can disable saving in SCHEDULE mode, so the save command is
            // re-evaluated.
            this.SaveDBPropertiesChangesCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Commands Implementation
        public DelegateCommand CancelDBPropertiesChangesCommand
        {
            get
            {
                if (_cancelDBPropertiesChangesCommand == null)
                    _cancelDBPropertiesChangesCommand = new DelegateCommand(CancelDBPropertiesChanges);
                return _cancelDBPropertiesChangesCommand;
            }
        }
        /// <summary>
        /// Restores only the mode map, by giving the data object the snapshot dictionary. Flag
        /// values already written through the property setters, and schedule objects edited in
        /// place, are not rolled back here, and the working lists are just dropped. A parameter
        /// that is not a Window only skips the close.
        /// </summary>
        private void CancelDBPropertiesChanges(object container)
        {
            
            this._data._mapScheduleTypeMode = this.mapScheduleTypeMode_BeforeChange;

            Window wd = container as Window;
            if (wd != null)
                wd.Close();

        }

        public DelegateCommand SaveDBPropertiesChangesCommand
        {
            get
            {
                if (_saveDBPropertiesChangesCommand == null)
                    _saveDBPropertiesChangesCommand = new DelegateCommand(SaveDBPropertiesChanges, CanSaveDBProperties);
                return _saveDBPropertiesChangesCommand;
            }
        }
        
        /// <summary>
        /// Only the displayed list is checked. In SCHEDULE mode at least one entry is needed, and
        /// every other mode allows saving. For example, in SCHEDULE mode with an empty install list
        /// displayed, save is disabled even if the download list has entries.
        /// </summary>
        private bool CanSaveDBProperties(object properties)
        {
            bool canSave = false;

            if (ScheduleMode.SCHEDULE == this._scheduleFrequencyMode)
            {
                if (this.Schedules != null && this.Schedules.Count > 0)
                {
                    canSave = true;
                }
            }
            else if (ScheduleMode.SCHEDULE != this._scheduleFrequencyMode)
            {
                canSave = true;
            }

            return canSave;
        }

        /// <summary>
        /// The parameter must be an object array of at least ten items in this order: description,
        /// research level, three booleans for low, medium and high priority, then PreMark, weekly
        /// update, DB-only, apply volumes and archive files. The first true priority flag wins, and
        /// if none is true the priority stays as it was. Unboxing a null or non-boolean item
        /// throws.
        /// </summary>
        private void SaveDBPropertiesChanges(object properties)
        {
            object[] v = properties as object[];
            this.Description = v[0] as string;
            this.SelectedResearchLevel = v[1] as string;
            if ((bool)v[2]) this.DBSchedulePriority = SchedulePriority.LOW;
            else if ((bool)v[3]) this.DBSchedulePriority = SchedulePriority.MEDIUM;
            else if ((bool)v[4]) this.DBSchedulePriority = SchedulePriority.HIGH;
            this.PreMark = (bool)v[5];
            this.UseWeeklyDBUpdate = (bool)v[6];
            this.DBOnly = (bool)v[7];
            this.ApplyVolumes = (bool)v[8];
            this.ArchiveFiles = (bool)v[9];

            // Hands the shared map over through the MapScheduleTypeMode property before the lists
            // are rebuilt.
            this._data.MapScheduleTypeMode = mapScheduleTypeMode;

            // The data lists are emptied and refilled from the working lists, so both additions
            // and deletions take effect, and each schedule is stamped with this editor's hash code
            // again.
            this._data.LSTSchedulesInstall.Clear();
            CopySchedules(this._installSchedules, this._data.LSTSchedulesInstall);

            this._data.LSTSchedulesDownload.Clear();
            CopySchedules(this._downloadSchedules, this._data.LSTSchedulesDownload);
            // Persisting happens only after all values and lists are in place; the view is closed
            // afterwards.
            this._data.SaveConfig();
            
            CloseView();
        }

        public DelegateCommand FlipScheduleCommand
        {
            get
            {
                if (flipScheduleCommand == null)
                    flipScheduleCommand = new DelegateCommand(FlipSchedule);
                return flipScheduleCommand;
            }
        }
        /// <summary>
        /// Does not toggle the type itself. It shows the list for whatever ScheduleTypeDisplayed
        /// already holds, then re-evaluates save, since the newly shown list may be empty.
        /// </summary>
        public void FlipSchedule(object state)
        {
            SetScheduleslistToDisplay();
            this.SaveDBPropertiesChangesCommand.RaiseCanExecuteChanged();
        }

      
        public DelegateCommand ScheduleModeCommand
        {
            get
            {
                if (_scheduleModeCommand == null)
                    _scheduleModeCommand = new DelegateCommand(SetScheduleMode);
                return _scheduleModeCommand;
            }
        }
        /// <summary>
        /// The argument is not used. The current ScheduleFrequencyMode is written to the displayed
        /// type's map entry and the list enabling is refreshed, repeating what that property's
        /// setter does, before save is re-evaluated.
        /// </summary>
        public void SetScheduleMode(object scheduleMode)
        {
            this.mapScheduleTypeMode[this._scheduleTypeDisplayed] = this.ScheduleFrequencyMode;
            if (ScheduleMode.SCHEDULE == this.ScheduleFrequencyMode)
            {
                this.IsScheduleListEnabled = true;
            }
            else
            {
                this.IsScheduleListEnabled = false;
            }
            this.SaveDBPropertiesChangesCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand AddScheduleCommand
        {
            get
            {
                if (addScheduleCommand == null)
                    addScheduleCommand = new DelegateCommand(AddSchedule, CanAddSchedule);
                return addScheduleCommand;
            }
        }
        /// <summary>
        /// Opens a schedule editor for this database whose AddSchedule callback is
        /// AddScheduleEntry, so a confirmed schedule lands in the working list of the displayed
        /// type. The window is looked up as an application resource keyed by the editor's type, and
        /// if none is found nothing is shown.
        /// </summary>
        public void AddSchedule(object schedule)
        {
            ScheduleEditorViewModel _scheduleEditorViewModel = new ScheduleEditorViewModel(this._data.DBCode);
            _scheduleEditorViewModel.AddSchedule = this.AddScheduleEntry;

            object _value = App.Current.TryFindResource(_scheduleEditorViewModel.GetType());
            if (_value != null && _value is Window)
            {
                Window _wd = _value as Window;
                EVVOTIA.V5.Shared.UI.Styles.StylesManager.Show<ScheduleEditorViewModel>(_wd, _scheduleEditorViewModel, true, false);

            }
            this.SaveDBPropertiesChangesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Adding is possible only in SCHEDULE mode; the ScheduleFrequencyMode setter re-raises
        /// this check whenever the mode changes.
        /// </summary>
        public bool CanAddSchedule(object schedule)
        {
            bool canAddSchedule = false;
            if (ScheduleMode.SCHEDULE == this._scheduleFrequencyMode)
            {
                canAddSchedule = true;
            }
            return canAddSchedule;
        }
        #endregion

        #region Business methods

        /// <summary>
        /// Swaps the bound list and the two captions, then reloads the mode stored for the new
        /// type. Going through the setter also refreshes the add command and list enabling, and
        /// writes the same value back to the map.
        /// </summary>
        private void SetScheduleslistToDisplay()
        {
            if (_scheduleTypeDisplayed == ScheduleType.DOWNLOAD)
            {
                this.Schedules = this._downloadSchedules;
                this.UpdateModeInstallText = Visibility.Hidden;
                this.UpdateModeDownloadText = Visibility.Visible;
            }
            else if (ScheduleType.INSTALL == this._scheduleTypeDisplayed)
            {
                this.Schedules = this._installSchedules;
                this.UpdateModeInstallText = Visibility.Visible;
                this.UpdateModeDownloadText = Visibility.Hidden;
            }
            this.ScheduleFrequencyMode = this.mapScheduleTypeMode[this._scheduleTypeDisplayed];
        }


        /// <summary>
        /// Appends without clearing the destination, so callers clear it first when replacing. The
        /// objects are shared, not cloned, and each gets ParentHashCode set to this editor's hash
        /// code.
        /// </summary>
        private void CopySchedules(ObservableCollection<ScheduleViewModel> _srcColl, ObservableCollection<ScheduleViewModel> _destColl)
        {
            foreach (ScheduleViewModel sch in _srcColl)
            {
                sch.ParentHashCode = this._hashCode;
                _destColl.Add(sch);
            }
        }
       
        #endregion

    }
}
