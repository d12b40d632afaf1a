/*
 * Deletes a database's selected queries, segments and UDVs, each kind handled on its own path
 * built on UserDataViewModel. Loading fetches one kind asynchronously from _database.DataLayer and
 * wraps each item with DatabaseUserDataItem.Get. For UDVs it also splits each description into the
 * Data entries that the grid columns bind to. A delete asks for confirmation, records how many
 * items are being processed and starts DeleteDatabaseUserDataAsync. The Deleting and Deleted
 * states handled in InformAboutAction produce the progress and result messages.
 * ApplyActionConsequences, on the UI dispatcher, clears the kind's running flag and runs
 * doAfterAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;

using Syncfusion.UI.Xaml.Grid;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    public class DeleteUserDataViewModel : UserDataViewModel
    {
        #region properties

        /// <summary>
        /// One delete command per kind; the constructor pairs each with a guard that needs a
        /// selection of that kind and IsRunning false.
        /// </summary>
        public RelayCommand QueryAction { get; set; }
        public RelayCommand SegmentAction { get; set; }
        public RelayCommand UDVAction { get; set; }

        #endregion

        #region constructors

        public DeleteUserDataViewModel(ViewModel.DatabaseViewModel dBUpdatesSchedules)
            : base(dBUpdatesSchedules)
        {
            QueryAction = new RelayCommand(() => DoQueryAction(), () => CanDoQueryAction());
            SegmentAction = new RelayCommand(() => DoSegmentAction(), () => CanDoSegmentAction());
            UDVAction = new RelayCommand(() => DoUDVAction(), () => CanDoUDVAction());

            // One grid column per UDV item name, in name order, bound to Data[0], Data[1] and so
            // on. These indexes line up with the string keys "0", "1" and so on that LoadSucceeded
            // adds to each UDV's Data. For example, two names give two columns with paths Data[0]
            // and Data[1].
            ColumnCollection = new ObservableCollection<GridColumn>();
            var localCount = 0;

            foreach (var item in dBUpdatesSchedules.UDVItemNames)
            {
                ColumnCollection.Add(CreateColumn(item, "Data[" + localCount + "]"));
                localCount++;
            }
        }

        #endregion

        #region methods

        #region loading

        /// <summary>
        /// The loading message is shown before the fetch starts. A null result counts as failure,
        /// while any list, even an empty one, counts as success. The continuation is not sent
        /// through the dispatcher, unlike ApplyActionConsequences.
        /// </summary>
        protected override void Load(UserDataType userDataType)
        {
            LoadPreparation(userDataType);

            _database.DataLayer.GetDatabaseUserDataAsync(_database.Config.DatabaseInfo, userDataType)
                .ContinueWith(task =>
                {
                    if (task.Result == null)
                    {
                        LoadFailed(userDataType);
                    }
                    else
                    {
                        LoadSucceeded(userDataType, task);
                    }
                });
        }

        /// <summary>
        /// Clears the kind's failure flag and shows its loading message. A value outside the three
        /// handled kinds changes nothing here; in LoadFailed and LoadSucceeded such a value only
        /// reaches the closing PropagatePropertyChanged.
        /// </summary>
        private void LoadPreparation(UserDataType userDataType)
        {
            switch (userDataType)
            {
                case UserDataType.Queries:
                    {
                        QueriesHasFailed = false;
                        QueriesMessage = LanguageManager.GetLanguageString("KeyLoadingQueries");
                        break;
                    }
                case UserDataType.Segments:
                    {
                        SegmentsHasFailed = false;
                        SegmentsMessage = LanguageManager.GetLanguageString("KeyLoadingSegments");
                        break;
                    }
                case UserDataType.UDVs:
                    {
                        UDVsHasFailed = false;
                        UDVsMessage = LanguageManager.GetLanguageString("KeyLoadingUdvs");
                        break;
                    }
            }
        }

        private void LoadFailed(UserDataType userDataType)
        {
            switch (userDataType)
            {
                case UserDataType.Queries:
                    {
                        // The backing field is cleared without going through the property setter,
                        // and the PropagatePropertyChanged call after the switch refreshes the
                        // view.
                        _queries = null;
                        QueriesHasFailed = true;
                        QueriesMessage = LanguageManager.GetLanguageString("KeyLoadQueriesFailed");
                        break;
                    }
                case UserDataType.Segments:
                    {
                        _segments = null;
                        SegmentsHasFailed = true;
                        SegmentsMessage = LanguageManager.GetLanguageString("KeyLoadSegmentsFailed");
                        break;
                    }
                case UserDataType.UDVs:
                    {
                        _udvs = null;
                        UDVsHasFailed = true;
                        UDVsMessage = LanguageManager.GetLanguageString("KeyLoadUdvsFailed");
                        break;
                    }
            }

            PropagatePropertyChanged();
        }

        /// <summary>
        /// The continuation receives an already completed task, so reading task.Result here does
        /// not wait.
        /// </summary>
        private void LoadSucceeded(UserDataType userDataType, Task<List<EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem>> task)
        {
            switch (userDataType)
            {
                case UserDataType.Queries:
                    {
                        // Replaces the whole collection with fresh wrappers, each starting with
                        // IsSelected false, so earlier selections are not carried over.
                        Queries = new ObservableCollection<EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem>(task.Result.Select(item => EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem.Get(item)));
                        QueriesHasFailed = false;
                        QueriesMessage = string.Empty;
                        break;
                    }
                case UserDataType.Segments:
                    {
                        Segments = new ObservableCollection<EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem>(task.Result.Select(item => EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem.Get(item)));
                        SegmentsHasFailed = false;
                        SegmentsMessage = string.Empty;
                        break;
                    }
                case UserDataType.UDVs:
                    {
                        UDVs = new ObservableCollection<EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem>(task.Result.Select(item => EVVOTIA.V5.DataUpdate.UI.ViewModel.DatabaseUserDataItem.Get(item)));

                        // With a single column, the whole description goes under key "0" with each
                        // '|' turned into a space, so "North|42" becomes "North 42". Description
                        // falls back to Name when blank.
                        if (ColumnCollection.Count == 1)
                        {
                            foreach (var descriptionItem in UDVs)
                            {
                                var data = "0";
                                var description = descriptionItem.Description.Replace('|', ' ');
                                descriptionItem.Data.Add(data, description);
                            }
                        }
                        else
                        {
                            // With several columns, or none, each '|'-separated part goes under
                            // its position, so "North|42" gives Data["0"] = "North" and Data["1"]
                            // = "42". Parts beyond the column count get keys that no column binds
                            // to. A description with fewer parts leaves the later columns without
                            // an entry. Each wrapper's Data starts empty, so Add never meets a
                            // duplicate key.
                            foreach (var descriptionItem in UDVs)
                            {
                                var splittedDescriptionItems = descriptionItem.Description.Split('|');
                                var index = 0;
                                foreach (var splittedDescriptionItem in splittedDescriptionItems)
                                {
                                    var data = index.ToString();
                                    descriptionItem.Data.Add(data, splittedDescriptionItem);
                                    index++;
                                }
                            }
                        }

                        UDVsHasFailed = false;
                        UDVsMessage = string.Empty;
                        break;
                    }
            }

            PropagatePropertyChanged();
        }

        #endregion

        #region actions

        /// <summary>
        /// Guards for the three commands built in the constructor.
        /// </summary>
        protected bool CanDoQueryAction()
        {
            return QueriesHasSelections && !IsRunning;
        }

        protected bool CanDoSegmentAction()
        {
            return SegmentsHasSelections && !IsRunning;
        }

        protected bool CanDoUDVAction()
        {
            return UDVsHasSelections && !IsRunning;
        }

        protected void DoQueryAction()
        {
            // Proceeds only on a Yes result. The selection is checked again after the dialog, so a
            // confirmed prompt with nothing selected only clears the message.
            var messageBoxResult = StylesManager.ShowNotification<Window>(null, LanguageKeys.KeyCanDeleteQueries, null, string.Empty, false);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                QueriesMessage = string.Empty;
                if (QueriesHasSelections)
                    DeleteQueries();
            }
        }

        protected void DoSegmentAction()
        {
            // Same confirm-then-delete flow as DoQueryAction, for segments.
            var messageBoxResult = StylesManager.ShowNotification<Window>(null, LanguageKeys.KeyCanDeleteSegments, null, string.Empty, false);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                SegmentsMessage = string.Empty;
                if (SegmentsHasSelections)
                    DeleteSegments();
            }
        }

        protected void DoUDVAction()
        {
            // Same confirm-then-delete flow as DoQueryAction, for UDVs.
            var messageBoxResult = StylesManager.ShowNotification<Window>(null, LanguageKeys.KeyCanDeleteUDVs, null, string.Empty, false);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                UDVsMessage = string.Empty;
                if (UDVsHasSelections)
                    DeleteUDVs();
            }
        }

        protected override bool CanDoAction()
        {
            return (QueriesOrSegmentsHasSelections || UDVsHasSelections) && !IsRunning;
        }

        /// <summary>
        /// Deletes each kind that has a selection, each after its own confirmation.
        /// </summary>
        protected override void DoAction()
        {
            // Up to three prompts appear in this order: queries, segments, UDVs. Declining one
            // does not stop the next.
            if (QueriesHasSelections)
                DoQueryAction();
            if (SegmentsHasSelections)
                DoSegmentAction();
            if (UDVsHasSelections)
                DoUDVAction();
        }

        /// <summary>
        /// Deleting works on the database's items; there are no files to act on.
        /// </summary>
        protected override void DoActionOnQueriesAndSegmentsFile()
        {
        }

        /// <summary>
        /// Also empty, like DoActionOnQueriesAndSegmentsFile.
        /// </summary>
        protected override void DoActionOnUDVsFile()
        {
        }

        private void DeleteQueries()
        {
            // The count recorded here is what the Deleted message later reports. It is the
            // selected count, or the whole loaded Queries count when DeletePreparation returns
            // null, or 0 when nothing is loaded. For example, 3 selected of 10 gives 3, and a null
            // list with 10 loaded gives 10.
            var itemsForAction = DeletePreparation(UserDataType.Queries);
            QueriesProcessed = itemsForAction != null 
                ? itemsForAction.Count
                : Queries != null ? Queries.Count : 0;

            // The list goes on unchanged, even when null or empty; the continuation only refreshes
            // the view.
            _database.DataLayer.DeleteDatabaseUserDataAsync(_database.Config.DatabaseInfo, UserDataType.Queries, itemsForAction)
                .ContinueWith(task =>
                {
                    if (!task.IsCompleted)
                        UpdateMessages_OnActionFailed(UserDataType.Queries, LanguageManager.GetLanguageString("KeyDeleteQueriesFailed"));

                    PropagatePropertyChanged();
                });
        }

        private void DeleteSegments()
        {
            // Same counting and delete flow as DeleteQueries, for segments.
            var itemsForAction = DeletePreparation(UserDataType.Segments);
            SegmentsProcessed = itemsForAction != null
                ? itemsForAction.Count
                : Segments != null ? Segments.Count : 0;

            _database.DataLayer.DeleteDatabaseUserDataAsync(_database.Config.DatabaseInfo, UserDataType.Segments, itemsForAction)
                .ContinueWith(task =>
                {
                    if (!task.IsCompleted)
                        UpdateMessages_OnActionFailed(UserDataType.Segments, LanguageManager.GetLanguageString("KeyDeleteSegmentsFailed"));

                    PropagatePropertyChanged();
                });
        }

        private void DeleteUDVs()
        {
            // Same counting and delete flow as DeleteQueries, for UDVs.
            var itemsForAction = DeletePreparation(UserDataType.UDVs);
            UDVsProcessed = itemsForAction != null
                ? itemsForAction.Count
                : UDVs != null ? UDVs.Count : 0;

            _database.DataLayer.DeleteDatabaseUserDataAsync(_database.Config.DatabaseInfo, UserDataType.UDVs, itemsForAction)
                .ContinueWith(task =>
                {
                    if (!task.IsCompleted)
                        UpdateMessages_OnActionFailed(UserDataType.UDVs, LanguageManager.GetLanguageString("KeyDeleteUdvsFailed"));

                    PropagatePropertyChanged();
                });
        }

        private List<EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem> DeletePreparation(UserDataType userDataType)
        {
            // An empty, non-null list returns at once without a deleting message, so zero selected
            // items shows nothing new. A null or non-empty list shows the kind's deleting message
            // before it is returned.
            var itemsForAction = GetItemsForAction(userDataType, delete: true);
            if (itemsForAction != null && itemsForAction.Count == 0)
                return itemsForAction;

            switch (userDataType)
            {
                case UserDataType.Queries:
                    {
                        UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyDeletingQueries"));
                        break;
                    }
                case UserDataType.Segments:
                    {
                        UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyDeletingSegments"));
                        break;
                    }
                case UserDataType.UDVs:
                    {
                        UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyDeletingUDVs"));
                        break;
                    }
            }

            return itemsForAction;
        }

        #endregion

        protected override void ApplyActionConsequences(DatabaseStatus databaseStatus)
        {
            // BeginInvoke queues the body on the UI thread, so this method returns before the work
            // runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Makes WPF ask commands again whether they can execute, for every state that
                // arrives, not only the three handled below.
                CommandManager.InvalidateRequerySuggested();

                switch (databaseStatus.State)
                {
                    case DatabaseUpdateState.DeletedUDVs:
                    {
                        // The running flag is cleared before doAfterAction is invoked with the
                        // same kind; other states leave the flags alone.
                        _udvsIsRunning = false;
                            doAfterAction.Invoke(UserDataType.UDVs);
                        break;
                    }
                    case DatabaseUpdateState.DeletedQueries:
                    {
                        _queriesIsRunning = false;
                            doAfterAction.Invoke(UserDataType.Queries);
                        break;
                    }
                    case DatabaseUpdateState.DeletedSegments:
                    {
                        _segmentsIsRunning = false;
                            doAfterAction.Invoke(UserDataType.Segments);
                        break;
                    }
                }

            }), new object[0]);
        }

        protected override void InformAboutAction(DatabaseStatus databaseStatus)
        {
            // Deleting and Deleted share one branch per kind; other states are ignored, and unlike
            // ApplyActionConsequences this does not switch to the dispatcher.
            switch (databaseStatus.State)
            {
                case DatabaseUpdateState.DeletingUDVs:
                case DatabaseUpdateState.DeletedUDVs:
                    {
                        // An error shows the failure message in either state. Otherwise Deleting
                        // shows the in-progress text, and Deleted formats the processed count and
                        // the loaded total as the first and second arguments, for example 3 and 10
                        // for three of ten UDVs.
                        if (databaseStatus.HasError)
                            UpdateMessages_OnActionFailed(UserDataType.UDVs, LanguageManager.GetLanguageString("KeyDeleteUdvsFailed"));
                        else
                            UpdateMessages(UserDataType.UDVs, databaseStatus.State == DatabaseUpdateState.DeletingUDVs
                                ? LanguageManager.GetLanguageString("KeyDeletingUDVs")
                                : string.Format(LanguageManager.GetLanguageString("KeyDeletedUDVs"), UDVsProcessed, UDVs != null ? UDVs.Count : 0));

                        break;
                    }
                case DatabaseUpdateState.DeletingQueries:
                case DatabaseUpdateState.DeletedQueries:
                    {
                        if (databaseStatus.HasError)
                            UpdateMessages_OnActionFailed(UserDataType.Queries, LanguageManager.GetLanguageString("KeyDeleteQueriesFailed"));
                        else
                            UpdateMessages(UserDataType.Queries, databaseStatus.State == DatabaseUpdateState.DeletingQueries
                                ? LanguageManager.GetLanguageString("KeyDeletingQueries")
                                : string.Format(LanguageManager.GetLanguageString("KeyDeletedQueries"), QueriesProcessed, _queries != null ? _queries.Count : 0));

                        break;
                    }
                case DatabaseUpdateState.DeletingSegments:
                case DatabaseUpdateState.DeletedSegments:
                    {
                        if (databaseStatus.HasError)
                            UpdateMessages_OnActionFailed(UserDataType.Segments, LanguageManager.GetLanguageString("KeyDeleteSegmentsFailed"));
                        else
                            UpdateMessages(UserDataType.Segments, databaseStatus.State == DatabaseUpdateState.DeletingSegments
                                ? LanguageManager.GetLanguageString("KeyDeletingSegments")
                                : string.Format(LanguageManager.GetLanguageString("KeyDeletedSegments"), SegmentsProcessed, _segments != null ? _segments.Count : 0));

                        break;
                    }
            }
        }

        #endregion
    }
}
