/*
 * Wizard page view model for choosing a database type, kept in the shared QuerySharedData so that
 * other wizard pages see the same choice. Every read of DbTypes rebuilds the candidate list from
 * the DatabaseType enum, filtered by the data type picked earlier and marked by whether
 * Data.Databases holds such a database. SelectedDbType writes straight through to Data, and the
 * page is valid once a type is set.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using DataType = EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel.DataType;

namespace EVVOTIA.V5.Core.UI
{
    public class SelectDbTypeViewModel : WizardPageViewModelBase
    {
        #region Constructor

        public SelectDbTypeViewModel(QuerySharedData data)
        {
            Data = data;
        }

        #endregion

        #region Properties

        public QuerySharedData Data { get; set; }

        /// <summary>
        /// Lists every database type that fits the chosen data kind, except Newcar, with a flag
        /// telling whether a database of that type exists; with no data type chosen, the
        /// non-volumes types are listed.
        /// </summary>
        public IEnumerable<DatabaseTypeItem> DbTypes
        {
            get
            {
                // The query is lazy and runs again for each Any call below. A database matches
                // when its IsVolumes equals whether Volumes was chosen, so a null data type
                // matches the non-volumes databases.
                var installedDbTypes = Data.Databases
                    .Where(d => d.IsVolumes == (Data.SelectedDataType == DataType.Volumes))
                    .Select(d => d.Type)
                    .Distinct();

                // Distinct removes enum names that share one underlying value, so such aliases
                // appear only once.
                return Enum.GetValues(typeof(DatabaseType))
                    .Cast<DatabaseType>().Distinct()
                    .Where(d => (Data.SelectedDataType == DataType.Volumes && d.IsVolumes() ||
                                 Data.SelectedDataType != DataType.Volumes && !d.IsVolumes()) &&
                                d != DatabaseType.Newcar)
                    .Select(d => new DatabaseTypeItem(d, installedDbTypes.Any(i => i == d)));
            }
        }

        public DataType? SelectedDataType { get { return Data.SelectedDataType; } }


        public DatabaseType? SelectedDbType
        {
            get
            {
                return Data.SelectedDbType;
            }
            set
            {
                // The value lives in Data, so SelectCountryAndSubjectGroupViewModel.Countries sees
                // the new type and rebuilds its country list on its next read.
                Data.SelectedDbType = value;
                OnPropertyChanged("SelectedDbType");
            }
        }

        #endregion

        #region Methods

        public override string DisplayName
        {
            get
            {
                return LanguageManager.GetLanguageString("KeySelectTypeOfData");
            }
        }

        public override string DatabaseStatus
        {
            get
            {
                if (SelectedDataType != null)
                {
                    return DataTypeToTranslatedText.Instance.Convert(SelectedDataType, Type.GetType("string"), null, null).ToString();
                   
                }
                return "";
            }
        }

        public override bool IsValid()
        {
            return SelectedDbType != null;
        }

        /// <summary>
        /// With exactly one listed type it is selected automatically and true is returned, so
        /// calling this changes SelectedDbType.
        /// </summary>
        public override bool IsSingleSelection()
        {
            // Each of the three reads of DbTypes here builds a fresh sequence and queries
            // Data.Databases again.
            if (DbTypes != null && DbTypes.Count() == 1)
            {
                SelectedDbType = DbTypes.First().Type;
                return true;
            }
            return false;
        }
        #endregion


    }
}
