/*
 * Wraps a saved query's info for a query list, where a null info stands for the default entry:
 * that entry shows a localized default name, no description, id 0, selections but no conditions.
 * Name and Description write through to the wrapped info, while the include flags are local copies
 * seeded from it in the constructor.
 */
using EVVOTIA.V5.Core.Api.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Languages;

namespace EVVOTIA.V5.Core.UI
{
    public class QueryItem : Notifier
    {
        private IQueryInfo _queryInfo;

        private bool _includeSelections;

        private bool _includeConditions;

        private bool _isSelected;

        public QueryItem(IQueryInfo query)
        {
            _queryInfo = query;
            // With no info, both include flags stay false.
            if (_queryInfo != null)
            {
                IncludeConditions = query.HasConditions;
                IncludeSelections = query.HasSelections;
            }
        }

        /// <summary>
        /// Null for the default entry.
        /// </summary>
        public IQueryInfo Value
        {
            get
            {
                return _queryInfo;
            }
        }

        public string Name
        {
            get
            {
                // The default entry has no info to rename, so the setter below ignores writes in
                // that case.
                if (_queryInfo == null)
                {
                    return LanguageManager.GetLanguageString("KeyDefSelect");
                }
                return _queryInfo.Name;
            }
            set
            {
                if (_queryInfo != null && value != _queryInfo.Name)
                {
                    // Writes into the info object itself, so any other holder of the same
                    // reference sees the new name.
                    _queryInfo.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Description
        {
            get
            {
                if (_queryInfo == null)
                {
                    return null;
                }
                return _queryInfo.Description;
            }
            set
            {
                if (_queryInfo != null && value != _queryInfo.Description)
                {
                    _queryInfo.Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public int Id
        {
            get
            {
                if (_queryInfo == null)
                {
                    return 0;
                }
                return _queryInfo.Id;
            }
        }

        public bool IncludeConditions
        {
            get
            {
                return _includeConditions;
            }
            set
            {
                if (value != _includeConditions)
                {
                    _includeConditions = value;
                    OnPropertyChanged(nameof(IncludeConditions));
                    // Also raises HasConditions so views bound to it refresh, although
                    // HasConditions reads the wrapped info and not this flag.
                    OnPropertyChanged(nameof(HasConditions));
                }
            }
        }

        public bool IncludeSelections
        {
            get
            {
                return _includeSelections;
            }
            set
            {
                if (value != _includeSelections)
                {
                    _includeSelections = value;
                    OnPropertyChanged(nameof(IncludeSelections));
                    // Same pairing as IncludeConditions: the HasSelections notification is raised
                    // alongside.
                    OnPropertyChanged(nameof(HasSelections));
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool HasSelections
        {
            get
            {
                // With no info the entry counts as having selections (true), while HasConditions
                // gives false.
                if (_queryInfo == null)
                {
                    return true;
                }
                return _queryInfo.HasSelections;
            }
        }

        public bool HasConditions
        {
            get
            {
                if (_queryInfo == null)
                {
                    return false;
                }
                return _queryInfo.HasConditions;
            }
        }

        public bool IsDefault
        {
            // True for the null-info entry and also for any wrapped query whose Id is 0.
            get { return Id == 0; }
        }
    }
}
