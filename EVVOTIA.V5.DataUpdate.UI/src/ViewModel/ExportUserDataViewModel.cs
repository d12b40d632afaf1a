/*
 * Lists a database's queries, segments and UDVs, exports the selected ones and downloads the
 * resulting files. Each kind loads asynchronously from the data layer into an observable
 * collection, and UDV descriptions are split on '|' into indexed Data entries that the grid
 * columns bind to. DoAction sends one export request per kind, except that selected queries and
 * segments go together in a single request typed as Queries. The status overrides turn
 * DatabaseStatus updates into progress and result messages and put each finished export's file
 * name at the front of its file list. The file actions then download the chosen file into a folder
 * the user picks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.Shared.UI.Languages;
using SharedUserDataItem = EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// Export view model for user data, which uses the data layer and configuration held in the
    /// base class's _database.
    /// </summary>
    public class ExportUserDataViewModel : UserDataViewModel
    {
        /// <summary>
        /// Builds one grid column per UDV item name, bound by position: for names A, B and C the
        /// paths are Data[0], Data[1] and Data[2]. These indexes line up with the string keys "0",
        /// "1", "2" that LoadSucceeded adds to each UDV item's Data.
        /// </summary>
        public ExportUserDataViewModel(DatabaseViewModel dBUpdatesSchedules)
            : base(dBUpdatesSchedules)
        {
            ColumnCollection = new ObservableCollection<Syncfusion.UI.Xaml.Grid.GridColumn>();
            // Running column index, which becomes the Data key in each binding path.
            var ui = 0;

            foreach (var udvItemName in dBUpdatesSchedules.UDVItemNames)
            {
                ColumnCollection.Add(CreateColumn(udvItemName, $"Data[{ui}]"));
                ui++;
            }
        }

        /// <summary>
        /// Set to true when DoAction takes the combined queries-and-segments path, and false when
        /// the kinds are exported separately.
        /// </summary>
        bool _exportingBothQueriesAndSegments;

        /// <summary>
        /// Shows the loading state at once, then finishes in a continuation when the data layer
        /// returns. A null result is treated as a failed load.
        /// </summary>
        protected override void Load(UserDataType userDataType)
        {
            LoadPreparation(userDataType);

            _database.DataLayer
                    .GetDatabaseUserDataAsync(_database.Config.DatabaseInfo, userDataType)
                    .ContinueWith((task) =>
                    {
                        // A null list, rather than an empty one, is what sends the load to the
                        // failure branch; an empty list loads as an empty collection.
                        if (task.Result == null)
                            LoadFailed(userDataType);
                        else
                            LoadSucceeded(userDataType, task);
                    });
        }

        #region Load

        /// <summary>
        /// Clears the failed flag and shows the loading message for the one kind being loaded. Any
        /// other enum value changes nothing.
        /// </summary>
        private void LoadPreparation(UserDataType userDataType)
        {
            switch (userDataType)
            {
                case UserDataType.Queries:
                    QueriesHasFailed = false;
                    QueriesMessage = LanguageManager.GetLanguageString("KeyLoadingQueries");
                    break;

                case UserDataType.Segments:
                    SegmentsHasFailed = false;
                    SegmentsMessage = LanguageManager.GetLanguageString("KeyLoadingSegments");
                    break;

                case UserDataType.UDVs:
                    UDVsHasFailed = false;
                    UDVsMessage = LanguageManager.GetLanguageString("KeyLoadingUdvs");
                    break;
            }
        }

        /// <summary>
        /// Nulls the backing list so no stale items stay listed, marks the kind failed and shows
        /// its failure message. It then raises change notifications so the view picks up every
        /// change together.
        /// </summary>
        private void LoadFailed(UserDataType userDataType)
        {
            switch (userDataType)
            {
                case UserDataType.Queries:
                    _queries = null;
                    QueriesHasFailed = true;
                    QueriesMessage = LanguageManager.GetLanguageString("KeyLoadQueriesFailed");
                    break;

                case UserDataType.Segments:
                    _segments = null;
                    SegmentsHasFailed = true;
                    SegmentsMessage = LanguageManager.GetLanguageString("KeyLoadSegmentsFailed");
                    break;

                case UserDataType.UDVs:
                    _udvs = null;
                    UDVsHasFailed = true;
                    UDVsMessage = LanguageManager.GetLanguageString("KeyLoadUdvsFailed");
                    break;
            }

            PropagatePropertyChanged();
        }

        /// <summary>
        /// Wraps each returned shared item in a UI item with DatabaseUserDataItem.Get, clears the
        /// failed state and message, and notifies the view. UDVs get an extra step that fills Data
        /// from their descriptions.
        /// </summary>
        private void LoadSucceeded(UserDataType userDataType, Task<List<SharedUserDataItem>> task)
        {
            switch (userDataType)
            {
                case UserDataType.Queries:
                    Queries = new ObservableCollection<DatabaseUserDataItem>(task.Result.Select(item => (DatabaseUserDataItem.Get(item))));
                    QueriesHasFailed = false;
                    QueriesMessage = string.Empty;
                    break;

                case UserDataType.Segments:
                    Segments = new ObservableCollection<DatabaseUserDataItem>(task.Result.Select(item => (DatabaseUserDataItem.Get(item))));
                    SegmentsHasFailed = false;
                    SegmentsMessage = string.Empty;
                    break;

                case UserDataType.UDVs:
                    UDVs = new ObservableCollection<DatabaseUserDataItem>(task.Result.Select(item => (DatabaseUserDataItem.Get(item))));
                    // With a single column, the whole description goes under key "0", with each
                    // '|' replaced by a space. With more columns, each '|'-separated part goes
                    // under its own index. For example, "North|East" becomes "North East" in one
                    // column, or "0"="North" and "1"="East" with two.
                    if (ColumnCollection.Count == 1)
                    {
                        foreach (DatabaseUserDataItem item in UDVs)
                        {
                            string word = item.Description.Replace('|', ' ');
                            item.Data.Add("0", word);
                        }
                    }
                    else
                    {
                        foreach (DatabaseUserDataItem item in UDVs)
                        {
                            // Parts beyond the number of columns still get keys, but no column
                            // binds to them.
                            string[] words = item.Description.Split('|');
                            int ui = 0;

                            foreach (string t in words)
                            {
                                item.Data.Add(ui.ToString(), t);
                                ui++;
                            }
                        }
                    }
                    UDVsHasFailed = false;
                    UDVsMessage = string.Empty;
                    break;
            }

            PropagatePropertyChanged();
        }

        #endregion

        /// <summary>
        /// The action is available when anything is selected in queries/segments or in UDVs, and
        /// nothing is running.
        /// </summary>
        protected override bool CanDoAction()
        {
            return (QueriesOrSegmentsHasSelections || UDVsHasSelections) && !IsRunning;
        }

        #region DoAction

        /// <summary>
        /// Clears old messages and then starts each needed export without waiting for it. Results
        /// arrive later through the continuations and the status overrides.
        /// </summary>
        protected override void DoAction()
        {
            ClearMessages();

            // When both queries and segments are selected they go out in one combined request, so
            // the separate query and segment exports are skipped.
            if (QueriesHasSelections && SegmentsHasSelections)
                ExportQueriesAndSegments();
            else
            {
                _exportingBothQueriesAndSegments = false;

                if (QueriesHasSelections)
                    ExportQueries();

                if (SegmentsHasSelections)
                    ExportSegments();
            }

            // UDVs are exported on their own, whatever was chosen for queries and segments.
            if (UDVsHasSelections)
                ExportUDVs();


            // Tells the view to re-read the file-action state after the exports have started.
            OnPropertyChanged("ActionOnQueriesAndSegmentsFile");
            OnPropertyChanged("ActionOnUDVsFile");
        }

        #region ExportQueriesAndSegments

        /// <summary>
        /// Sends the combined list as one Queries export. Because there is only one request, a
        /// faulted or cancelled task marks every selected kind as failed, not just one.
        /// </summary>
        private void ExportQueriesAndSegments()
        {
            _exportingBothQueriesAndSegments = true;

            List<SharedUserDataItem> itemsForAction = CombineQueriesAndSegmentsSelectionForExport();

            _database.DataLayer
                    .ExportDatabaseUserDataAsync(_database.Config.DatabaseInfo,
                                                UserDataType.Queries,
                                                itemsForAction)
                    .ContinueWith(task =>
                    {
                        if (task.Exception != null || task.IsCanceled)
                        {
                            if (QueriesHasSelections)
                                UpdateMessages_OnActionFailed(UserDataType.Queries, LanguageManager.GetLanguageString("KeyExportQueriesFailed"));
                            if (SegmentsHasSelections)
                                UpdateMessages_OnActionFailed(UserDataType.Segments, LanguageManager.GetLanguageString("KeyExportSegmentsFailed"));
                        }

                        PropagatePropertyChanged();
                    });
        }

        /// <summary>
        /// Gathers the selected queries and then the selected segments. It records each count and
        /// shows an "exporting" message only for kinds that have items. For example, 3 queries and
        /// 2 segments give QueriesProcessed 3, SegmentsProcessed 2 and a list of 5 with the queries
        /// first.
        /// </summary>
        private List<SharedUserDataItem> CombineQueriesAndSegmentsSelectionForExport()
        {
            List<SharedUserDataItem> queriesItems = GetItemsForAction(UserDataType.Queries, false);

            if (queriesItems.Any())
            {
                QueriesProcessed = queriesItems.Count;
                UpdateMessages(UserDataType.Queries, LanguageManager.GetLanguageString("KeyExportingQueries"));
            }

            List<SharedUserDataItem> segmentsItems = GetItemsForAction(UserDataType.Segments, false);

            if (segmentsItems.Any())
            {
                SegmentsProcessed = segmentsItems.Count;
                UpdateMessages(UserDataType.Segments, LanguageManager.GetLanguageString("KeyExportingSegments"));
            }

            // Appends the segments to the queries list itself and returns that list as the
            // combined result.
            queriesItems.AddRange(segmentsItems);
            return queriesItems;
        }

        #endregion

        /// <summary>
        /// Starts the query export and records how many items it covers, for the final message.
        /// </summary>
        private void ExportQueries()
        {
            List<SharedUserDataItem> itemsForAction = ExportPreparation(UserDataType.Queries);

            // With no list returned, the count falls back to all loaded queries, or 0 if none are
            // loaded. For example, a null list with 12 loaded queries gives 12.
            QueriesProcessed = itemsForAction != null
                                            ? itemsForAction.Count
                                            : (Queries != null) ? Queries.Count : 0;

            _database.DataLayer
                    .ExportDatabaseUserDataAsync(_database.Config.DatabaseInfo,
                                                UserDataType.Queries,
                                                itemsForAction)
                    .ContinueWith(task =>
                    {
                        // Only task failure or cancellation is handled here. Success messages come
                        // from InformAboutAction.
                        if (task.Exception != null || task.IsCanceled)
                            UpdateMessages_OnActionFailed(UserDataType.Queries, LanguageManager.GetLanguageString("KeyExportQueriesFailed"));

                        PropagatePropertyChanged();
                    });
        }

        /// <summary>
        /// Same as ExportQueries, but for segments, with their own count fallback and failure
        /// message.
        /// </summary>
        private void ExportSegments()
        {
            List<SharedUserDataItem> itemsForAction = ExportPreparation(UserDataType.Segments);

            SegmentsProcessed = itemsForAction != null
                                                ? itemsForAction.Count
                                                : (Segments != null) ? Segments.Count : 0;

            _database.DataLayer
                    .ExportDatabaseUserDataAsync(_database.Config.DatabaseInfo,
                                                UserDataType.Segments,
                                                itemsForAction)
                    .ContinueWith(task =>
                    {
                        if (task.Exception != null || task.IsCanceled)
                            UpdateMessages_OnActionFailed(UserDataType.Segments, LanguageManager.GetLanguageString("KeyExportSegmentsFailed"));

                        PropagatePropertyChanged();
                    });
        }

        /// <summary>
        /// Same pattern for UDVs. The null-conditional gives 0 when the UDVs are not loaded.
        /// </summary>
        private void ExportUDVs()
        {
            List<SharedUserDataItem> itemsForAction = ExportPreparation(UserDataType.UDVs);
            UDVsProcessed = itemsForAction != null
                                            ? itemsForAction.Count
                                            : UDVs?.Count ?? 0;

            _database.DataLayer
                    .ExportDatabaseUserDataAsync(_database.Config.DatabaseInfo,
                                                UserDataType.UDVs,
                                                itemsForAction)
                    .ContinueWith(task =>
                    {
                        if (task.Exception != null || task.IsCanceled)
                            UpdateMessages_OnActionFailed(UserDataType.UDVs, LanguageManager.GetLanguageString("KeyExportUdvsFailed"));

                        PropagatePropertyChanged();
                    });
        }

        /// <summary>
        /// Gets the selected items for one kind and shows its "exporting" message. An empty list
        /// comes back at once with no message, while a null or non-empty list gets the message
        /// first.
        /// </summary>
        private List<SharedUserDataItem> ExportPreparation(UserDataType userDataType)
        {
            var itemsForAction = GetItemsForAction(userDataType, false);

            if (itemsForAction != null && itemsForAction.Count == 0)
                return itemsForAction;

            switch (userDataType)
            {
                case UserDataType.Queries:
                    UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyExportingQueries"));
                    break;

                case UserDataType.Segments:
                    UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyExportingSegments"));
                    break;

                case UserDataType.UDVs:
                    UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyExportingUDVs"));
                    break;
            }

            return itemsForAction;
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher, because it changes bound collections and
        /// re-queries command availability.
        /// </summary>
        protected override void ApplyActionConsequences(DatabaseStatus databaseStatus)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Asks WPF to re-check CanExecute, so the action button reflects the running flags
                // cleared below.
                CommandManager.InvalidateRequerySuggested();

                switch (databaseStatus.State)
                {
                    case DatabaseUpdateState.ExportingQueriesFinished:
                    case DatabaseUpdateState.ExportingSegmentsFinished:

                        // The new export file goes at index 0 and is selected, so the newest file
                        // is the default download. Either finished state clears both the query and
                        // segment running flags, since the two can share one export.
                        QueriesAndSegmentsFiles.Insert(0, Path.GetFileName(databaseStatus.DatabaseUserDataFile));
                        QueriesAndSegmentsFile = QueriesAndSegmentsFiles[0];
                        _queriesIsRunning = _segmentsIsRunning = false;
                        break;

                    case DatabaseUpdateState.ExportingUDVsFinished:

                        UDVsFiles.Insert(0, Path.GetFileName(databaseStatus.DatabaseUserDataFile));
                        UDVsFile = UDVsFiles[0];
                        _udvsIsRunning = false;
                        break;
                }
            }));
        }

        /// <summary>
        /// Maps each export state to a message for its kind. An in-progress state shows
        /// "exporting", and a finished state shows the processed count against the loaded total.
        /// For example, 3 processed of 10 loaded queries gives the format arguments 3 and 10, and
        /// any error shows the failure message instead.
        /// </summary>
        protected override void InformAboutAction(DatabaseStatus databaseStatus)
        {
            switch (databaseStatus.State)
            {
                case DatabaseUpdateState.ExportingUDVs:
                case DatabaseUpdateState.ExportingUDVsFinished:

                    if (databaseStatus.HasError)
                        UpdateMessages_OnActionFailed(UserDataType.UDVs, LanguageManager.GetLanguageString("KeyExportUdvsFailed"));
                    else
                        UpdateMessages(UserDataType.UDVs,
                                        databaseStatus.State == DatabaseUpdateState.ExportingUDVs
                                                            ? LanguageManager.GetLanguageString("KeyExportingUDVs")
                                                            : string.Format(LanguageManager.GetLanguageString("KeyExportedUDVs"),
                                                                            UDVsProcessed, (UDVs != null) ? UDVs.Count : 0));
                    break;

                case DatabaseUpdateState.ExportingQueries:
                case DatabaseUpdateState.ExportingQueriesFinished:

                    if (databaseStatus.HasError)
                        UpdateMessages_OnActionFailed(UserDataType.Queries, LanguageManager.GetLanguageString("KeyExportQueriesFailed"));
                    else
                        UpdateMessages(UserDataType.Queries,
                                        databaseStatus.State == DatabaseUpdateState.ExportingQueries
                                                            ? LanguageManager.GetLanguageString("KeyExportingQueries")
                                                            : string.Format(LanguageManager.GetLanguageString("KeyExportedQueries"),
                                                                            QueriesProcessed, (_queries != null) ? _queries.Count : 0));

                        // A combined export reports only under the Queries states, so the segment
                        // message is updated from here whenever segments are selected as well.
                        if (SegmentsHasSelections)
                        {
                            // The segment message follows the same query state and error flag as
                            // the query message above it.
                            if (databaseStatus.HasError)
                                UpdateMessages_OnActionFailed(UserDataType.Segments, LanguageManager.GetLanguageString("KeyExportSegmentsFailed"));
                            else
                                UpdateMessages(UserDataType.Segments,
                                                databaseStatus.State == DatabaseUpdateState.ExportingQueries
                                                                    ? LanguageManager.GetLanguageString("KeyExportingSegments")
                                                                    : string.Format(LanguageManager.GetLanguageString("KeyExportedSegments"),
                                                                                    SegmentsProcessed, (_segments != null) ? _segments.Count : 0));
                        }

                        break;

                case DatabaseUpdateState.ExportingSegments:
                case DatabaseUpdateState.ExportingSegmentsFinished:

                    // Reached when segments were exported on their own, with their own status
                    // states.
                    if (databaseStatus.HasError)
                        UpdateMessages_OnActionFailed(UserDataType.Segments, LanguageManager.GetLanguageString("KeyExportSegmentsFailed"));
                    else
                        UpdateMessages(UserDataType.Segments,
                                        databaseStatus.State == DatabaseUpdateState.ExportingSegments
                                                            ? LanguageManager.GetLanguageString("KeyExportingSegments")
                                                            : string.Format(LanguageManager.GetLanguageString("KeyExportedSegments"),
                                                                            SegmentsProcessed, (_segments != null) ? _segments.Count : 0));
                    break;
            }
        }

        #endregion

        #region ActionOnQueriesAndSegmentsFile

        /// <summary>
        /// Asks for a destination folder and downloads the selected queries-and-segments file
        /// there. Cancelling the dialog, or getting an empty path back, does nothing.
        /// </summary>
        protected override void DoActionOnQueriesAndSegmentsFile()
        {
            string selectedPath = EVVOTIA.V5.Shared.UI.Styles.UtiHelper.FileExplorer.ChooseFolder(LanguageManager.GetLanguageString("KeyChooseFolderDownloadedFile"), null);

            if (string.IsNullOrEmpty(selectedPath))
                return;

            DownloadAndSaveAFile(FileType.QueriesAndSegments, QueriesAndSegmentsFile, selectedPath);
        }

        #endregion

        #region ActionOnUDVsFile

        /// <summary>
        /// Same as the queries-and-segments action, but for the selected UDV file.
        /// </summary>
        protected override void DoActionOnUDVsFile()
        {
            string selectedPath = EVVOTIA.V5.Shared.UI.Styles.UtiHelper.FileExplorer.ChooseFolder(LanguageManager.GetLanguageString("KeyChooseFolderDownloadedFile"), null);

            if (string.IsNullOrEmpty(selectedPath))
                return;

            DownloadAndSaveAFile(FileType.UDVs, UDVsFile, selectedPath);
        }

        #endregion

        #region DynamicDownloadAndSaveFile

        /// <summary>
        /// Starts a download through the data layer and handles the result in the callback. When
        /// the download works, the file is saved first and only then is the success message shown
        /// for that file kind.
        /// </summary>
        private void DownloadAndSaveAFile(FileType fileType, string fileName, string selectedPath)
        {
            _database.DataLayer.DownloadFile(fileName,
                (task) =>
                {
                    // On failure (a faulted task, or no stream from the service), the message is
                    // shown and nothing is written to disk.
                    if (task.IsFaulted || task.Result == null)
                    {
                        UpdateMessagesFile_OnActionFailed(fileType, LanguageManager.GetLanguageString("KeyDownloadFileFailed"));
                        return;
                    }

                    SaveDownloadedFile(task.Result, fileName, selectedPath);
                    UpdateMessagesFile(fileType, LanguageManager.GetLanguageString("KeyDownloadedFile"));
                });
        }

        /// <summary>
        /// Keeps only the file name part of fileName, so the file is written directly inside the
        /// chosen folder. FileMode.Create overwrites a file that already has that name.
        /// </summary>
        private void SaveDownloadedFile(Stream stream, string fileName, string selectedPath)
        {
            fileName = Path.GetFileName(fileName);
            fileName = Path.Combine(selectedPath, fileName);

            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                // Copies from the stream's current position to its end.
                stream.CopyTo(fileStream);
            }
        }

        #endregion
    }
}
