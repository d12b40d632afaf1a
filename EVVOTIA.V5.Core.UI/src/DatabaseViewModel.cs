/*
 * Presents one IDatabase for data binding. Its description, update date, translated country and
 * database type are read through to the database on each access. Its subject groups are fetched
 * once, cached as an id-to-label dictionary, and turned on demand into a BindingList of
 * SubjectGroup items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using UtiHelper = EVVOTIA.V5.Shared.UI.Styles.UtiHelper;

namespace EVVOTIA.V5.Core.UI
{

    public class DatabaseViewModel : Notifier
    {

        public DatabaseViewModel(IDatabase database)
        {
            _database = database;
        }

        #region Database

        private IDictionary<int, string> _subjectGroups;
        private IDatabase _database;
        private BindingList<SubjectGroup> _subjectGroupCollection;
        public IDatabase Database { get { return _database; } }
        public string Description { get { return _database.Description; } }
        /// <summary>
        /// GetLastUpdateDate is called again on every read; nothing is cached.
        /// </summary>
        public DateTime? LastUpdateDate { get { return _database.GetLastUpdateDate(); } }
        public string Country
        {
            get
            {
                return CountryEVVOTIACodeToTranslatedNameConverter.Translate(_database.Country.EvvotiaCode);
            }
        }
        public string DatabaseType
        {
            get
            {
                return DatabaseTypeToTranslatedTextConverter.Translate(_database.Type.ToString());
            }
        }

        #endregion Database

        #region Subject Groups

        /// <summary>
        /// Fetches at most once while successful. When the fallback runs, it reports the error for
        /// the database code and returns null. _subjectGroups then stays null, so the next call
        /// sets the busy state and tries again.
        /// </summary>
        private IDictionary<int, string> GetSubjectGroups()
        {
            if (_database == null)
                return null;

            if (_subjectGroups == null)
            {
                UtiHelper.UiServices.SetBusyState();

                _subjectGroups = ErrorHandling.ExecuteSafely.Catch(() =>
                {
                    return _database.GetSubjectGroups();
                }, () =>
                {
                    Notify.ErrorWhileRetrievingSubjectGroups(_database.Code);
                    return null;
                }, "GetSubjectGroups");
            }



            return _subjectGroups;
        }
        public BindingList<SubjectGroup> SubjectGroupCollection
        {
            get
            {
                // Built only after a non-null fetch. While the fetch keeps failing, this returns
                // null and retries on each read.
                if (_subjectGroupCollection == null)
                {
                    IDictionary<int, string> subjectGroups = GetSubjectGroups();
                    if (subjectGroups != null)
                    {
                        _subjectGroupCollection = new BindingList<SubjectGroup>(subjectGroups.Select(sG => new SubjectGroup() { ID = sG.Key, Label = sG.Value }).ToList());
                    }
                }
                return _subjectGroupCollection;
            }
        }
        #endregion SGroup

    }//EOF DatabaseViewModel

    public class SubjectGroup : Notifier
    {

        public int ID
        {
            get { return _ID; }
            set
            {
                _ID = value; OnPropertyChanged("ID");
            }
        }
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// -1 marks an item whose ID has not yet been set.
        /// </summary>
        private int _ID = -1;
        private string _label = String.Empty;
    }//EOF SubjectGroup

}//EOF namespace
