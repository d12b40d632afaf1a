/*
 * Drives the wizard page where the user either picks a category of data (specs or volumes) or a
 * recently used database together with its subject group. Both choices are written into the shared
 * QuerySharedData, and each setter clears the other so only one route is active at a time. The
 * page is valid as soon as either choice is present.
 */
using System.Collections.Generic;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using DataType = EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel.DataType;

namespace EVVOTIA.V5.Core.UI
{
    public class SelectDataTypeViewModel : WizardPageViewModelBase
    {
        #region Fields

        List<DataTypeItem> _dataTypes = new List<DataTypeItem>();

        #endregion

        #region Constructor

        public SelectDataTypeViewModel(QuerySharedData data)
        {
            Data = data;

            // Each category's flag is whether any known database is of that kind: Specs checks for
            // non-volume databases, Volumes for volume ones.
            _dataTypes.Add(new DataTypeItem(DataType.Specs, Data.Databases.Any(d => !d.IsVolumes)));
            _dataTypes.Add(new DataTypeItem(DataType.Volumes, Data.Databases.Any(d => d.IsVolumes)));
        }

        #endregion

        #region Properties

        public List<DatabaseItem> LastUsedDatabases
        {
            get { return Data.LastUsedDatabases; }
        }

        public QuerySharedData Data { get; set; }

        public DataType? SelectedDataType
        {
            get
            {
                return Data.SelectedDataType;
            }
            // Choosing a category clears the last-used selection and with it the shared database
            // and subject group; a null value skips this step, which keeps the two setters from
            // calling each other endlessly.
            set
            {
                Data.SelectedDataType = value;
                OnPropertyChanged("SelectedDataType");

                // Deselect last used database 
                if (Data.SelectedDataType != null)
                    SelectedLastUsedDatabase = null;
            }
        }

        public List<DataTypeItem> DataTypes
        {
            get { return _dataTypes; }
        }

        public DatabaseItem SelectedLastUsedDatabase
        {
            // Derived rather than stored: it returns the entry whose database equals
            // Data.SelectedDatabase and whose code equals the selected group's key, e.g. database
            // D with group key 5 matches the entry (D, 5); with no group selected it yields null.
            get
            {
                if (LastUsedDatabases == null)
                    return null;
                return LastUsedDatabases.FirstOrDefault(d => d.Database == Data.SelectedDatabase && Data.SelectedSubjectGroup != null && d.SubjectGroupCode == Data.SelectedSubjectGroup.Value.Key);
            }
            set
            {
                // Picking an entry clears the category first, then copies the entry's database and
                // subject group into the shared data; clearing instead resets both shared values.
                if (value != null)
                {
                    SelectedDataType = null;
                    Data.SelectedDatabase = value.Database;
                    Data.SelectedSubjectGroup = new KeyValuePair<int, string> (value.SubjectGroupCode, value.SubjectGroupName);                    
                }
                else
                {
                    Data.SelectedDatabase = null;
                    Data.SelectedSubjectGroup = null;
                }
                OnPropertyChanged("SelectedLastUsedDatabase");
            }
        }


        #endregion

        #region Methods

        public override string DisplayName
        {
            get
            {
                return LanguageManager.GetLanguageString("KeySelectCategoryOfData");
            }
        }

        public override string DatabaseStatus
        {
            get
            {
                return "";
            }
        }

        public override bool IsValid()
        {
            return SelectedDataType != null || SelectedLastUsedDatabase != null;
        }

        public override bool IsSingleSelection()
        {
            return false;
        }


        #endregion
    }
}
