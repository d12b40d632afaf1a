/*
 * Lets the user pick query/segment (*.EXP) or user-defined-variable (*.TFF) files, upload them
 * through the data layer, load their items into grids, and import the selected items into the
 * database. Choosing a file runs ChooseFileToUpload and then UploadAFile, which adds the bare file
 * name to the matching file list. Loading a selected file goes through GetUserDataFromFile into
 * PopulateUserDataAsUploadSucceed; for UDVs this splits each description on '|' into the grid
 * columns built by the constructor. DoAction starts one asynchronous import per selected kind and
 * records the processed counts. InformAboutAction and ApplyActionConsequences turn database status
 * updates into messages and clear the per-kind running flags, all through state held in the base
 * class such as _database and doAfterAction.
 */
using EVVOTIA.V5.Shared.Messaging;
using EVVOTIA.V5.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.UI.Xaml.Grid;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;
using EVVOTIA.V5.DataUpdate.Shared;
using Microsoft.Practices.Unity;
using SharedUserDataItem = EVVOTIA.V5.DataUpdate.Shared.DatabaseUserDataItem;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    /// <summary>
    /// Serves the interaction between UserDataView and the Model
    /// </summary>
    public class ImportUserDataViewModel : UserDataViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether query definition will be overridden if they are present in the database or not.
        /// </summary>
        public bool OverrideQueries
        {
            // Read by ImportQueries and passed to the data layer as the override flag for query
            // imports; it starts out true.
            get { return _overrideQueries; }
            set
            {
                _overrideQueries = value; 
                // The string passed here must match the property name exactly, or bound controls
                // will not pick up the new value.
                OnPropertyChanged("OverrideQueries");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether segment definition will be overridden if they are present in the database or not.
        /// </summary>
        public bool OverrideSegments
        {
            // Read by ImportSegments as the override flag for segment imports; it also starts out
            // true. The UDV import never reads either flag and passes false instead.
            get { return _overrideSegments; }
            set
            {
                _overrideSegments = value; 
                OnPropertyChanged("OverrideSegments");
            }
        }

        #region private fields
        /// <summary>
        /// Backing field for OverrideQueries.
        /// </summary>
        private bool _overrideQueries = true;
        /// <summary>
        /// Backing field for OverrideSegments.
        /// </summary>
        private bool _overrideSegments = true;
        #endregion

        /// <summary>
        /// Inititlaizes a new instance of the ImportUserDataViewModel class. 
        /// </summary>
        /// <param name="dBUpdatesSchedules">Reference to the parent viewmodel (DatabaseViewModel) for a developing a relationship.</param>
        public ImportUserDataViewModel(DatabaseViewModel dBUpdatesSchedules)
            : base(dBUpdatesSchedules)
        {
            // The grid columns are built only once, here, from the parent's UDVImportItemNames;
            // later loads fill item.Data to match these columns but never change the columns.
            ColumnCollection = new ObservableCollection<GridColumn>();

            int colIndex = 0;
            foreach (string name in dBUpdatesSchedules.UDVImportItemNames)
            {
                // Each column binds to Data[n], where n is the column's position. For names
                // ["Code", "Label"] the paths are Data[0] and Data[1], which match the keys "0"
                // and "1" written in PopulateUserDataAsUploadSucceed.
                ColumnCollection.Add(CreateColumn(name, "Data[" + colIndex + "]"));
                colIndex++;
            }
        }

        /// <summary>
        /// Performs action on queries and segments file. Typically it is reading the file.
        /// </summary>
        protected override void DoActionOnQueriesAndSegmentsFile()
        {
            // ChooseFileToUpload returns null when no file was chosen, so a cancelled dialog
            // leaves the current file, the directory and the lists unchanged.
            string newItem = ChooseFileToUpload(LanguageManager.GetLanguageString("KeyChooseFileToUpload") , UserDataType.Query);
            if (string.IsNullOrEmpty(newItem))
            {
                return;
            }
            // The folder is stored on the shared _database, so the next dialog, for either kind of
            // file, opens in this folder.
            _database.ImportInitialDirectory = System.IO.Path.GetDirectoryName(newItem);
            // This holds the full path only until the upload succeeds; the upload callback then
            // replaces it with the bare file name.
            QueriesAndSegmentsFile = newItem;

            UploadAFile(UserDataType.Query);
        }

        /// <summary>
        /// Performs action on udvs file. Typically it is reading the file.
        /// </summary>
        protected override void DoActionOnUDVsFile()
        {
            // Same flow as for the query/segment file, but it uses the *.TFF filter and the UDV
            // file property.
            string newItem = ChooseFileToUpload(LanguageManager.GetLanguageString("KeyChooseFileToUpload") , UserDataType.UserDefinedVariable);
            if (string.IsNullOrEmpty(newItem))
            {
                return;
            }
            _database.ImportInitialDirectory = System.IO.Path.GetDirectoryName(newItem);
            // This holds the full path while uploading; on success UploadAFile swaps it for the
            // file name that goes into UDVsFiles.
            UDVsFile = newItem;

            UploadAFile(UserDataType.UserDefinedVariable);
        }

        /// <summary>
        /// In import mode both file buttons stay enabled; nothing about the current state disables
        /// them.
        /// </summary>
        protected override bool CanDoActionOnQueriesAndSegmentsFile()
        {
            return true;
        }
        protected override bool CanDoActionOnUDVsFile()
        {
            return true;
        }

        /// <summary>
        /// Choose a file by using file explorer. Description is all about what we are going to select a file for.
        /// </summary>
        /// <param name="description">Tells that what we have to select a file.</param>
        /// <param name="userDataType">Kind of user data the file holds.</param>
        private string ChooseFileToUpload(string description, UserDataType userDataType)
        {
            // Only UserDefinedVariable gets the *.TFF filter; Query, ItemSet and any other value
            // fall through to the *.EXP filter.
            string filterString = userDataType == UserDataType.UserDefinedVariable ?
                string.Format("{0} (*.TFF)|*.TFF", LanguageManager.GetLanguageString("KeyUdvs")) :
                string.Format("{0} (*.EXP)|*.EXP", LanguageManager.GetLanguageString("KeyQueriesSegments"));

            string initialFilePath = "";
            // With no remembered folder, an empty initial path is passed and the file explorer
            // chooses where to start.
            if (_database.ImportInitialDirectory != "")
            {
                initialFilePath = _database.ImportInitialDirectory;
            }

            // FirstOrDefault turns an empty selection into null, which both callers check with
            // IsNullOrEmpty before doing anything.
            return UtiHelper.FileExplorer.ChooseFile(description, filterString, initialFilePath, false).FirstOrDefault();
        }

        /// <summary>
        /// Uploads a file.
        /// </summary>
        private void UploadAFile(UserDataType userDataType)
        {
            // Determine parameters.
            FileType fileType = FileType.UDVFile;
            // The defaults describe a UDV upload; any other kind switches to the export file type
            // and the query/segment file path.
            string file = UDVsFile;
            if (userDataType != UserDataType.UserDefinedVariable)
            {
                fileType = FileType.ExportFile;
                file = QueriesAndSegmentsFile;
            }

            // Display message on screen while uploading that we are doing uploading.
            UpdateMessagesFile(fileType, LanguageManager.GetLanguageString("KeyUploadingFile"));

            // Perform uploading
            _database.DataLayer.UploadFile(fileType, file, null, (uploadedFile, succeeded) =>
            {
                // On failure the callback shows the failure message and returns, so the file lists
                // and the selected file stay as they were.
                if (!succeeded)
                {
                    UpdateMessagesFile_OnActionFailed(fileType, string.Format(LanguageManager.GetLanguageString("KeyUploadFileFailed")));
                    return;
                }

                UpdateMessagesFile(fileType, LanguageManager.GetLanguageString("KeyUploadedFile"));

                // Only the file name is kept, so both file lists hold names rather than full
                // paths.
                string fileName = System.IO.Path.GetFileName(uploadedFile);
                if (userDataType == UserDataType.UserDefinedVariable)
                {
                    // The Contains check stops the same name from being added twice; a new name
                    // goes to the top of the list.
                    if (!UDVsFiles.Contains(fileName))
                    {
                        UDVsFiles.Insert(0, fileName);
                    }

                    // This overwrites the full path set before the upload with the bare name,
                    // which is also the entry in UDVsFiles.
                    UDVsFile = fileName;
                }
                else
                {
                    if (!QueriesAndSegmentsFiles.Contains(fileName))
                    {
                        QueriesAndSegmentsFiles.Insert(0, fileName);
                    }

                    QueriesAndSegmentsFile = fileName;
                }

            });
        }

        protected override void PopulateQueriesAndSegmentsWhenFileIsSelected()
        {
            // With no file selected, both grids are replaced with empty collections, and the
            // bindings are notified before returning.
            if ( string.IsNullOrEmpty(QueriesAndSegmentsFile) )
            {
                Queries = new ObservableCollection<DatabaseUserDataItem>();
                Segments = new ObservableCollection<DatabaseUserDataItem>();

                PropagatePropertyChanged();
                return;
            }
            // The same file is read twice, once per kind; PopulateUserDataAsUploadSucceed keeps
            // only the items whose DataType matches the kind being loaded.
            GetUserDataFromFile(UserDataType.Query, QueriesAndSegmentsFile);
            GetUserDataFromFile(UserDataType.ItemSet, QueriesAndSegmentsFile);
        }

        protected override void PopulateUDVsWhenFileIsSelected()
        {
            if ( string.IsNullOrEmpty(UDVsFile) )
            {
                // With no UDV file selected, the UDV grid is emptied and no load is started.
                UDVs = new ObservableCollection<DatabaseUserDataItem>();
                return;
            }
            GetUserDataFromFile(UserDataType.UserDefinedVariable, UDVsFile);
        }

        private void GetUserDataFromFile(UserDataType userDataType, string fileName)
        {
            _database.DataLayer
                     .GetUserDataFromFileAsync(fileName, userDataType, _database.Config.DatabaseInfo)
                     .ContinueWith(t =>
                     {
                         // A faulted or cancelled load clears the grid for that kind and shows a
                         // failure message instead of reading t.Result.
                         if (t.IsFaulted || t.IsCanceled)
                         {
                             // The order matters here: populating with an empty list resets the
                             // HasFailed flag and the message for this kind, and the following
                             // call then sets the failure message. In the reverse order the
                             // failure message would be erased.
                             PopulateUserDataAsUploadSucceed(userDataType, new List<SharedUserDataItem>());
                             UpdateMessages_OnActionFailed(userDataType, LanguageManager.GetLanguageString(userDataType == UserDataType.Query ? "KeyLoadQueriesFailed" : userDataType == UserDataType.ItemSet ? "KeyLoadSegmentsFailed" : "KeyLoadUdvsFailed"));
                         }
                         else
                         {
                             // t.Result is read only when the task ran to completion, so reading
                             // it cannot rethrow the load exception.
                             PopulateUserDataAsUploadSucceed(userDataType, t.Result);
                         }
                     });
        }
        /// <summary>
        /// Replaces the whole collection for a single kind from the loaded items, clears that
        /// kind's failure flag and message, and then notifies the bindings. The same method also
        /// clears a grid after a failed load, by passing an empty list.
        /// </summary>
        private void PopulateUserDataAsUploadSucceed(UserDataType userDataType, List<SharedUserDataItem> list)
        {
            switch (userDataType)
            {
                case UserDataType.Query:
                    // Query and segment loads share one file, so each keeps only items of its own
                    // DataType; the UDV case below keeps every item.
                    Queries = new ObservableCollection<DatabaseUserDataItem>(list.Where(item => item.DataType == UserDataType.Query).Select(item => DatabaseUserDataItem.Get(item)));
                    QueriesHasFailed = false;
                    QueriesMessage = string.Empty;
                    break;
                case UserDataType.ItemSet:
                    Segments = new ObservableCollection<DatabaseUserDataItem>(list.Where(item => item.DataType == UserDataType.ItemSet).Select(item => DatabaseUserDataItem.Get(item)));
                    SegmentsHasFailed = false;
                    SegmentsMessage = string.Empty;
                    break;
                case UserDataType.UserDefinedVariable:
                    UDVs = new ObservableCollection<DatabaseUserDataItem>(list.Select(item => DatabaseUserDataItem.Get(item)));
                    // With a single grid column, the whole description goes into key "0", with
                    // each '|' replaced by a space; for example "North|Region" is shown as "North
                    // Region".
                    if ( ColumnCollection.Count == 1)
                    {
                        foreach (DatabaseUserDataItem item in UDVs)
                        {
                            // Show udvs with one column
                            string oneColName = item.Description.Replace('|', ' ');
                            item.Data.Add("0", oneColName);
                        }
                    }
                    else
                    {
                        foreach (DatabaseUserDataItem item in UDVs)
                        {
                            // Show udvs with more than one columns
                            string[] columns = item.Description.Split('|');

                            int columnIndex = 0;
                            foreach (string column in columns)
                            {
                                item.Data.Add(columnIndex.ToString(), column);
                                columnIndex++;
                            }
                        }
                    }

                    UDVsHasFailed = false;
                    UDVsMessage = string.Empty;
                    break;
            }

            // This runs for every kind, after the collection and its flags have been replaced, so
            // the grid and the status display refresh together.
            PropagatePropertyChanged();
        }

        /// <summary>
        /// Determines if action can be done or not.
        /// </summary>
        protected override bool CanDoAction()
        {
            // The action is enabled only when something is selected, no import is running, and the
            // database is not in the update-cancel state. A null status counts as not cancelled.
            if ( (QueriesOrSegmentsHasSelections || UDVsHasSelections) && 
                 !IsRunning && 
                 (_database.CurrentDBStatus == null || _database.CurrentDBStatus.State != DatabaseUpdateState.DatabaseUpdateCancel))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Performs action.
        /// </summary>
        protected override void DoAction()
        {
            // Clear current messages
            ClearMessages();

            // Each selected kind starts its own asynchronous import; none of them waits for the
            // others, so all three can run at the same time.
            if ( QueriesHasSelections ) { ImportQueries(); }
            if ( SegmentsHasSelections ) { ImportSegments(); }
            if ( UDVsHasSelections ) { ImportUDVs(); }
        }
        private void ImportQueries()
        {
            // The returned list decides both what is sent to the data layer and the processed
            // count shown in the final message.
            List<SharedUserDataItem> itemsToImport = ImportPreparation(UserDataType.Query);

            // If preparation returns null, the processed count falls back to the whole Queries
            // collection, or 0 when there is none. A list of 3 items gives 3 no matter how many
            // queries were loaded.
            QueriesProcessed = itemsToImport != null ? itemsToImport.Count :
                               (Queries != null ? Queries.Count : 0);

            // The override flag chosen by the user and the selected file name are passed on
            // together with the items to import.
            _database.DataLayer.ImportDatabaseUserDataAsync(_database.Config.DatabaseInfo, 
                                                           UserDataType.Query, QueriesAndSegmentsFile, OverrideQueries,
                                                           itemsToImport).ContinueWith(task =>
                                                           {
                                                               // The continuation reports only faults; progress and
                                                               // success messages come through InformAboutAction
                                                               // from the status updates.
                                                               if (task.IsFaulted)
                                                               {
                                                                   UpdateMessages_OnActionFailed(UserDataType.Query, LanguageManager.GetLanguageString("KeyImportQueriesFailed"));
                                                               }
                                                           });
        }
        /// <summary>
        /// Import segments.
        /// </summary>
        private void ImportSegments()
        {
            List<SharedUserDataItem> itemsToImport = ImportPreparation(UserDataType.ItemSet);

            // Same counting rule as for queries: the prepared list's count, otherwise the size of
            // Segments, otherwise 0.
            SegmentsProcessed = itemsToImport != null ? itemsToImport.Count :
                               (Segments != null ? Segments.Count : 0);

            // Segments are read from the same export file as queries, but they use their own
            // override flag.
            _database.DataLayer.ImportDatabaseUserDataAsync(_database.Config.DatabaseInfo, 
                                                           UserDataType.ItemSet, QueriesAndSegmentsFile, OverrideSegments,
                                                           itemsToImport).ContinueWith(task =>
                                                           {
                                                               if (task.IsFaulted)
                                                               {
                                                                   UpdateMessages_OnActionFailed(UserDataType.ItemSet, LanguageManager.GetLanguageString("KeyImportSegmentsFailed"));
                                                               }
                                                           });
        }
        /// <summary>
        /// Import udvs.
        /// </summary>
        private void ImportUDVs()
        {
            List<SharedUserDataItem> itemsToImport = ImportPreparation(UserDataType.UserDefinedVariable);

            // Same counting rule, based on the UDVs collection.
            UDVsProcessed = itemsToImport != null ? itemsToImport.Count :
                            (UDVs != null ? UDVs.Count : 0);

            // UDV imports always pass false for the override argument; neither override property
            // is used here.
            _database.DataLayer.ImportDatabaseUserDataAsync(_database.Config.DatabaseInfo, 
                                                           UserDataType.UserDefinedVariable, UDVsFile, false,
                                                           itemsToImport).ContinueWith(task =>
                                                           {
                                                               if (task.IsFaulted)
                                                               {
                                                                   UpdateMessages_OnActionFailed(UserDataType.UserDefinedVariable, LanguageManager.GetLanguageString("KeyImportUdvsFailed"));
                                                               }
                                                           });
        }

        /// <summary>
        /// Shows the "importing" message for the kind before its item list is built, so the message
        /// is already on screen when the asynchronous import begins.
        /// </summary>
        private List<SharedUserDataItem> ImportPreparation(UserDataType userDataType)
        {
            // Display relevant messages
            switch (userDataType)
            {
                case UserDataType.Query: 
                    UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyImportingQueries")); 
                    break;
                case UserDataType.ItemSet: 
                    UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyImportingSegments")); 
                    break;
                case UserDataType.UserDefinedVariable: 
                    UpdateMessages(userDataType, LanguageManager.GetLanguageString("KeyImportingUDVs")); 
                    break;
            }
            
            // Items that are marked as Add or Override.
            return GetItemsForAction(userDataType, false);
        }

        /// <summary>
        /// Whenever an action is done there there should be some consequances. These consequences are handled in this method by this name.
        /// </summary>
        /// <param name="databaseStatus">Database status after while doing a particular task.</param>
        protected override void ApplyActionConsequences(DatabaseStatus databaseStatus)
        {
            // The work is queued on the application dispatcher, so the command refresh and
            // doAfterAction run on the UI thread; BeginInvoke does not wait for them to finish.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Update the current state of the command.
                CommandManager.InvalidateRequerySuggested();

                if ( doAfterAction == null) { return; }

                // Only the three import-success states run the callback for their kind and clear
                // that kind's running flag; any other state has no effect here beyond the command
                // refresh.
                switch (databaseStatus.State)
                {
                    case DatabaseUpdateState.ImportUdvsSuccess:
                        doAfterAction(UserDataType.UserDefinedVariable);
                        _udvsIsRunning = false;
                        break;
                    case DatabaseUpdateState.ImportQueriesSuccess:
                        doAfterAction(UserDataType.Query);
                        _queriesIsRunning = false;
                        break;
                    case DatabaseUpdateState.ImportSegmentsSuccess:
                        doAfterAction(UserDataType.ItemSet);
                        _segmentsIsRunning = false;
                        break;
                }
            }));
        }

        protected override void InformAboutAction(DatabaseStatus databaseStatus)
        {
            // Each "importing" state shares a branch with the matching "success" state. In every
            // branch HasError is checked first, so an error status always shows the failure
            // message, whatever the state.
            switch (databaseStatus.State)
            {
                case DatabaseUpdateState.ImportingUdvs:
                case DatabaseUpdateState.ImportUdvsSuccess:
                    {
                        if ( databaseStatus.HasError )
                        {
                            UpdateMessages_OnActionFailed(UserDataType.UserDefinedVariable, LanguageManager.GetLanguageString("KeyImportUdvsFailed"));
                            break;
                        }

                        // While importing, the in-progress text is shown; on success the format
                        // string gets the processed count and the total loaded, so 3 imported out
                        // of 10 loaded UDVs passes 3 and 10.
                        UpdateMessages(UserDataType.UserDefinedVariable, 
                                       databaseStatus.State == DatabaseUpdateState.ImportingUdvs ? 
                                                                                        LanguageManager.GetLanguageString("KeyImportingUDVs") : 
                                                                                        string.Format(LanguageManager.GetLanguageString("KeyImportedUDVs"), UDVsProcessed, UDVs.Count));
                        break;
                    }
                case DatabaseUpdateState.ImportingQueries:
                case DatabaseUpdateState.ImportQueriesSuccess:
                    {
                        if ( databaseStatus.HasError )
                        {
                            UpdateMessages_OnActionFailed(UserDataType.Query, LanguageManager.GetLanguageString("KeyImportQueriesFailed"));
                            break;
                        }

                        // The success text for queries takes QueriesProcessed and the size of the
                        // loaded query collection, using 0 when that collection is null.
                        UpdateMessages(UserDataType.Query, 
                                       databaseStatus.State == DatabaseUpdateState.ImportingQueries ? 
                                                                                 LanguageManager.GetLanguageString("KeyImportingQueries") : 
                                                                                 string.Format( LanguageManager.GetLanguageString("KeyImportedQueries"), QueriesProcessed, _queries != null ? _queries.Count : 0 ));
                        break;
                    }
                case DatabaseUpdateState.ImportingSegments:
                case DatabaseUpdateState.ImportSegmentsSuccess:
                    {
                        if ( databaseStatus.HasError )
                        {
                            UpdateMessages_OnActionFailed(UserDataType.ItemSet, LanguageManager.GetLanguageString("KeyImportSegmentsFailed"));
                            break;
                        }

                        // The success text for segments uses SegmentsProcessed and the loaded
                        // segment count, which is also 0 when no segments are loaded.
                        UpdateMessages(UserDataType.ItemSet, 
                                       databaseStatus.State == DatabaseUpdateState.ImportingSegments ? 
                                                                                  LanguageManager.GetLanguageString("KeyImportingSegments") :
                                                                                  string.Format(LanguageManager.GetLanguageString("KeyImportedSegments"), SegmentsProcessed, (_segments != null ? _segments.Count : 0) ));
                        break;
                    }
            }
        }
    }
}
