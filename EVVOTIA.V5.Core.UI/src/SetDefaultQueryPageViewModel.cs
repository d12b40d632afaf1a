/*
 * A settings tab page for choosing a default query for each database. The constructor reads the
 * list of database entries from the settings object and selects the first. Queries are fetched
 * lazily: DropDownOpened loads an entry's queries the first time its drop-down opens, selects the
 * query matching the stored default or else the first one, and marks the entry loaded so later
 * openings skip the fetch. Save passes through to the settings object, and IsValid always returns
 * true.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Command;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using EVVOTIA.V5.Core.UI.ControlPanel.Model.Interface.Interface;

namespace EVVOTIA.V5.Core.UI
{
    public class SetDefaultQueryPageViewModel : TabPageViewModel
    {
        #region Data Members

        IDBQuerySettings _dbQuerySettings;

        private DBQueryDetails _selectedDBQueryDetails;
        /// <summary>
        /// Selected DBQueryDetails
        /// </summary>
        public DBQueryDetails SelectedDBQueryDetails
        {
            get { return _selectedDBQueryDetails; }
            set { _selectedDBQueryDetails = value;
            OnPropertyChanged("SelectedDBQueryDetails"); }
        }
        
        private BindingList<DBQueryDetails> _dbQueryList;

        /// <summary>
        /// collection of available DBQueryDetails
        /// </summary>
        public BindingList<DBQueryDetails> DBQueryList
        {
            get { return _dbQueryList; }
            set { _dbQueryList = value;
            OnPropertyChanged("DBQueryList"); }
        }

        public RelayCommand LoadQueriesCommand { get; set; }

        #endregion

        /// <summary>
        /// IsEnabled is read once here, so later changes to it do not change TabEnabled.
        /// </summary>
        public SetDefaultQueryPageViewModel(string headerKey, DBQuerySettings dbQuerySettings)
        {
            _header = headerKey;
            _dbQuerySettings = dbQuerySettings;
            _isEnabled = dbQuerySettings.IsEnabled;
            DBQueryList = _dbQuerySettings.GetDBQueryList();
            // Null when the list is empty.
            SelectedDBQueryDetails = DBQueryList.FirstOrDefault();
        }

        public override string Header
        {
            get
            {
                return LanguageManager.GetLanguageString(_header);
            }
        }

        public override Boolean TabEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        public override bool IsValid()
        {
            return true;
        }

        public override bool Load()
        {
            _dbQuerySettings.LoadSettings();
            return true;
        }

        public override bool Save()
        {
            return _dbQuerySettings.SaveSettings();
        }

        public void DropDownOpened(object obj)
        {
            // obj must be a DBQueryDetails: another type fails the cast, and null fails at the
            // QueriesLoaded check.
            DBQueryDetails selectedDBQueryDetails = (DBQueryDetails)obj;

            if (!selectedDBQueryDetails.QueriesLoaded)
            {
                ObservableCollection<Query> queryList = _dbQuerySettings.GetQueryList(selectedDBQueryDetails.DatabaseCode);

                // When the list is null, QueriesLoaded stays false, so the next opening tries
                // again.
                if (queryList != null)
                {
                    // Clearing first stops queries from being added twice if the entry already
                    // held some.
                    selectedDBQueryDetails.Queries.Clear();

                    foreach (Query query in queryList)
                    {
                        selectedDBQueryDetails.Queries.Add(query);

                        // If several queries have the default name, the last one stays selected.
                        if (query.QueryName == selectedDBQueryDetails.DefaultQuery)
                        {
                            // Set the query selected for the selected region so that it doesn't get reset when the query list is recreated
                            selectedDBQueryDetails.SelectedQuery = query;
                        }
                    }

                    // Only falls back when nothing is selected; with an empty query list
                    // SelectedQuery stays null.
                    if (selectedDBQueryDetails.SelectedQuery == null)
                    {
                        selectedDBQueryDetails.SelectedQuery = selectedDBQueryDetails.Queries.FirstOrDefault();
                    }
                    
                    selectedDBQueryDetails.QueriesLoaded = true;
                }
            }
        }
       
    }
}
