/*
 * Drives a wizard page where the user picks a country, then a subject group, for the database type
 * already chosen in the shared QuerySharedData. Countries is rebuilt lazily whenever the shared
 * database type differs from the one cached in _selectedDbType. Choosing a country writes it to
 * the shared data and loads that database's subject groups, while the chosen subject group is
 * stored directly in the shared data. The country setter re-raises the flag properties derived
 * from the country and the loaded groups, so the view can switch between the group list and a
 * not-available message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel;
using EVVOTIA.V5.Core.UI.ErrorHandling;
using EVVOTIA.V5.Core.UI.Utility;
using EVVOTIA.V5.Shared.Model;
using EVVOTIA.V5.Shared.Settings;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;
using EVVOTIA.V5.Shared.UI.Styles;
using EVVOTIA.V5.Shared.UI.Styles.Common;
using Common = EVVOTIA.V5.Shared.UI.Styles.Common;
using EVVOTIA.V5.Shared.UI.Styles.UtiHelper;

namespace EVVOTIA.V5.Core.UI
{
    public class SelectCountryAndSubjectGroupViewModel : WizardPageViewModelBase, ISearchProperty
    {
        #region Fields

        /// <summary>
        /// Database type the cached _countries list was built for; comparing it with
        /// Data.SelectedDbType tells Countries when to rebuild and lets the SelectedCountry setter
        /// see that a change is pending.
        /// </summary>
        DatabaseType? _selectedDbType;
        ObservableCollection<CountryViewModel> _countries;
        CountryViewModel _selectedCountry;
        ObservableCollection<KeyValuePair<int, string>> _subjectGroups;
        ICloseAction _closeActionHandler;
 
        #endregion

        #region Properties

        public QuerySharedData Data { get; set; }

        public DatabaseType? SelectedDbType { get { return Data.SelectedDbType; } }
        public ObservableCollection<CountryViewModel> Countries
        {
            get
            {
                if (_selectedDbType != Data.SelectedDbType)
                {
                    // With no database type chosen, the cache and selection are cleared without
                    // any change notification and the getter returns null.
                    if (!Data.SelectedDbType.HasValue)
                    {
                        _selectedCountry = null;
                        _countries = null;
                        _selectedDbType = null;
                        return null;
                    }
                    // Builds one country view model per database of the chosen type; sorting
                    // descending on the MultiCountry bool puts multi-country entries first, then
                    // the rest are ordered by label.
                    _countries = new ObservableCollection<CountryViewModel>(Data.Databases.Where(d => d.Type == Data.SelectedDbType)
                                                                                           .Select(d => new CountryViewModel(d.Country))
                                                                                           .Distinct()
                                                                                           .OrderByDescending(c => c.MultiCountry)
                                                                                           .ThenBy(n => n.Label));

                    // Groups loaded for the old type no longer apply; this is cleared through the
                    // field, so no change notification is raised here.
                    _subjectGroups = null;

                    // A country already held in the shared data is matched by its EvvotiaCode and
                    // set through the field, which skips the subject group reload. Otherwise a
                    // previously selected country is re-selected through the setter, which reloads
                    // groups and raises notifications, and becomes null if the new list has no
                    // matching code.
                    if (Data.SelectedCountry != null)
                    {
                        _selectedCountry = _countries.Where(c => c.Code.Equals(Data.SelectedCountry.EvvotiaCode)).FirstOrDefault();
                    }
                    else if (SelectedCountry != null)
                    {
                        SelectedCountry = _countries.Where(c => c.Code.Equals(SelectedCountry.Code)).FirstOrDefault();
                    }
                    
                    // Updated only after the re-selection above, so the setter's no-change check
                    // sees differing types and still runs even when the same country object is
                    // passed back.
                    _selectedDbType = Data.SelectedDbType;
                }
                return _countries;
            }
        }

        public CountryViewModel SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                // No actual change. Return.
                if (_selectedCountry == value && _selectedDbType == Data.SelectedDbType)
                    return;

                // Set selected country

                _selectedCountry = value;
                // Notify the property change
                OnPropertyChanged("SelectedCountry");
                OnPropertyChanged("IsRegionOrCountryNotSelected");
                // Reset selected subject group
                SelectedSubjectGroup = null;
                // Clearing both here means a country whose groups cannot be loaded leaves
                // SubjectGroups null, which makes DatabaseIsNotAvailable true.
                SubjectGroups = null;

                // A null country leaves Data.SelectedCountry as it was; only a non-null one is
                // written back and triggers the group load.
                if (value != null)
                {
                    Data.SelectedCountry = value.Country;
                    LoadSubjectGroups();
                }

                OnPropertyChanged("DatabaseIsNotAvailable");
                OnPropertyChanged("HasSubjectGroups");
            }
        }

        public bool IsRegionOrCountryNotSelected
        {
            get
            {
                return _selectedCountry == null;
            }
        }

        public ObservableCollection<KeyValuePair<int, string>> SubjectGroups
        {
            get
            {
                return _subjectGroups;
            }
            set
            {
                _subjectGroups = value;
                OnPropertyChanged("SubjectGroups");
                OnPropertyChanged("HasSubjectGroups");
            }
        }

        /// <summary>
        /// Kept only in the shared data, so the choice survives moving between pages and IsValid
        /// reads it from there.
        /// </summary>
        public KeyValuePair<int, string>? SelectedSubjectGroup
        {
            get
            {
                return Data.SelectedSubjectGroup;
            }
            set
            {
                Data.SelectedSubjectGroup = value;

                OnPropertyChanged("SelectedSubjectGroup");
            }
        }
        public override string DisplayName
        {
            get
            {
                return "Select a country and subject group";
            }
        }

        public override string DatabaseStatus
        {
            get
            {
                if (SelectedDbType != null)
                {
                    var str = DatabaseTypeToTranslatedTextConverter.Translate(SelectedDbType.Value.ToString());
                    return str;
                }
                return "";
            }
        }

        #endregion

        #region COnstructor

        public SelectCountryAndSubjectGroupViewModel(QuerySharedData data, ICloseAction closeActionHandler)
        {
            Data = data;
            _closeActionHandler = closeActionHandler;
        }

        #endregion

        #region Methods

        public override bool IsValid()
        {
            return SelectedCountry != null && Data.SelectedDatabase != null && SelectedSubjectGroup != null;
        }

        public override bool IsSingleSelection()
        {
            return false;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Fetches the selected database's groups and sorts them by name. Both the null-result path
        /// and the fallback lambda notify an error with the database code and yield null, which
        /// turns DatabaseIsNotAvailable true. When no database is selected it does nothing, leaving
        /// the list the setter cleared.
        /// </summary>
        private void LoadSubjectGroups()
        {
            if (Data.SelectedDatabase == null)
                return;
            UiServices.SetBusyState();
            SubjectGroups = ExecuteSafely.Catch<ObservableCollection<KeyValuePair<int, string>>>(() =>
            {
                var subjectGroups = Data.SelectedDatabase.GetSubjectGroups();

                if (subjectGroups == null)
                {
                    Notify.ErrorWhileRetrievingSubjectGroups(Data.SelectedDatabase.Code);
                    return null;
                }

                return new ObservableCollection<KeyValuePair<int, string>>(subjectGroups.OrderBy(g => g.Value)
                                                                                          .Select(g => new KeyValuePair<int, string>(g.Key, g.Value)));
            },
            () =>
            {
                Notify.ErrorWhileRetrievingSubjectGroups(Data.SelectedDatabase.Code);
                return null;
            });
        }

        #endregion

        #region Properties

        public bool DatabaseIsNotAvailable
        {
            get
            {
                // False while no country is chosen; otherwise true when the groups are missing or
                // empty, so this and HasSubjectGroups are never both true.
                return IsRegionOrCountryNotSelected ? false : (SubjectGroups == null || SubjectGroups.Count == 0);
            }
        }

        public bool HasSubjectGroups
        {
            get
            {
                return !IsRegionOrCountryNotSelected && (SubjectGroups != null && SubjectGroups.Count > 0);
            }
        }

        public string DatabaseNotAvailableMessage
        {
            get
            {
                return string.Format(Common.Tools.GetNotificationTranslation(61045));
            }
        }

        #endregion

        #region ISearchProperty Members

        public IList<string> PropertiesToSearch
        {
            get
            {
                return new List<String> { "Label" };
            }
        }

        #endregion
    }
}
