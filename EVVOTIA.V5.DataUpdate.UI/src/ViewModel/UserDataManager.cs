/*
 * Groups three UserDataViewModel instances (export, import and delete) that share one
 * DatabaseViewModel, and routes each database status update to the model whose action it belongs
 * to. After an import or delete finishes, a callback sets the export and delete models' lists for
 * the affected data type to null. HasUserData is not stored between reads: each read queries the
 * data layer again, checking queries, then segments, then lookups.
 */
using EVVOTIA.V5.DataUpdate.Shared;
using EVVOTIA.V5.DataUpdate.UI.Helper;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Collections.Generic;

namespace EVVOTIA.V5.DataUpdate.UI.ViewModel
{
    public class UserDataManager : Notifier
    {
        private DatabaseViewModel _database;

        private UserDataViewModel _exportViewModel;

        public UserDataViewModel ExportViewModel
        {
            get { return _exportViewModel; }
            set
            {
                _exportViewModel = value;
                OnPropertyChanged("ExportViewModel");
            }
        }

        private UserDataViewModel _importViewModel;

        public UserDataViewModel ImportViewModel
        {
            get { return _importViewModel; }
            set
            {
                _importViewModel = value;
                OnPropertyChanged("ImportViewModel");
            }
        }

        private UserDataViewModel _deleteViewModel;

        public UserDataViewModel DeleteViewModel
        {
            get { return _deleteViewModel; }
            set
            {
                _deleteViewModel = value;
                OnPropertyChanged("DeleteViewModel");
            }
        }

        private bool _hasUserData;

        /// <summary>
        /// Each read runs up to three data-layer queries and overwrites _hasUserData. No change
        /// notification is raised for this property.
        /// </summary>
        public bool HasUserData
        {
            get
            {
                RequestIfThereIsAnyUserData();
                return _hasUserData;
            }
        }

        public UserDataManager(DatabaseViewModel database)
        {
            _database = database;
            InitialiseExport();
            InitialiseImport();
            InitialiseDelete();
        }

        /// <summary>
        /// At most one branch runs. A status that is not export, import or delete is ignored.
        /// </summary>
        internal void HandleDatabaseUpdateState(DatabaseStatus databaseStatus)
        {
            if (databaseStatus.IsExport())
            {

                ExportViewModel.DealWithActionConsequences(databaseStatus);
               
            }
            else if (databaseStatus.IsImport())
            {
                ImportViewModel.DealWithActionConsequences(databaseStatus);
              
            }
            else if (databaseStatus.IsDelete())
            {
                DeleteViewModel.DealWithActionConsequences(databaseStatus);
              
            }
        }

        private void InitialiseExport()
        {
           
            ExportViewModel = UserDataViewModel.GetExport(_database);
        }

        private void InitialiseImport()
        {
            ImportViewModel = UserDataViewModel.GetImport(_database);

            // Runs after an import of the given type. It sets the export and delete models' lists
            // for that type to null and leaves the import model's own lists untouched. Any other
            // enum value changes nothing. The lambda reads ExportViewModel and DeleteViewModel
            // when it runs, not when it is created, so DeleteViewModel only needs to be set by the
            // time an import completes.
            ImportViewModel.doAfterAction = (UserDataType userDataType) =>
            {
                switch (userDataType)
                {
                    case UserDataType.Lookup:
                        ExportViewModel.UDVs = null;
                        DeleteViewModel.UDVs = null;
                        break;
                    case UserDataType.Query:
                        ExportViewModel.Queries = null;
                        DeleteViewModel.Queries = null;
                        break;
                    case UserDataType.Segment:
                        ExportViewModel.Segments = null;
                        DeleteViewModel.Segments = null;
                        break;
                }
            };
        }

        private void InitialiseDelete()
        {
            DeleteViewModel = UserDataViewModel.GetDelete(_database);

            // Same clearing as after an import. The delete model's own list for the deleted type
            // is included.
            DeleteViewModel.doAfterAction = (UserDataType userDataType) =>
            {
                switch (userDataType)
                {
                    case UserDataType.Lookup:
                        ExportViewModel.UDVs = null;
                        DeleteViewModel.UDVs = null;
                        break;
                    case UserDataType.Query:
                        ExportViewModel.Queries = null;
                        DeleteViewModel.Queries = null;
                        break;
                    case UserDataType.Segment:
                        ExportViewModel.Segments = null;
                        DeleteViewModel.Segments = null;
                        break;
                }
            };
        }


        /// <summary>
        /// Stops at the first type that returns items. For example, with no queries but one
        /// segment, two queries run and lookups are never checked. Lookups are skipped for volume
        /// databases, so a volume database holding only lookups reports false.
        /// </summary>
        private void RequestIfThereIsAnyUserData()
        {
            IsThereAny(UserDataType.Query);
            if (!_hasUserData)
                IsThereAny(UserDataType.Segment);
            if (!_hasUserData && !_database.IsVolumeDB)
                IsThereAny(UserDataType.Lookup);
        }

        private void IsThereAny(UserDataType userDataType)
        {
            List<Shared.DatabaseUserDataItem> dataItems = _database.DataLayer.GetDatabaseUserData(_database.Config.DatabaseInfo, userDataType);
            // A null list counts as empty. Each call replaces the previous result, so the caller's
            // order of checks decides the final value.
            _hasUserData = dataItems != null && dataItems.Count > 0;
        }
    }
}
