using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.Styles;
using System;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// A country in the tree with its makes, expand state and a translated label used for
    /// searching.
    /// </summary>
    public class CountryItem : Notifier, ISearchableItem, ISearchableItem2
    {
        #region Constructors
        public CountryItem()
        {
            Makes = new ObservableCollection<MakeItem>();
        }


        #endregion
        #region Private fields

        /// <summary>
        /// A flag indicating if this item is a match in the search
        /// </summary>
        private bool _isAMatch;
        private bool _isExpanded;

        #endregion

        #region Public properties

        /// <summary>
        /// Tree expansion state; notifies only on real changes.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }
        
        public string EvvotiaCode { get; set; }

        /// <summary>
        /// Computed from the code on every read, so it carries no notification of its own when
        /// EvvotiaCode changes.
        /// </summary>
        public string Label
        {
            get
            {
                return CountryEVVOTIACodeToTranslatedNameConverter.Translate(EvvotiaCode);
            }
        }

        /// <summary>
        /// Gets the list of car makes for this country
        /// </summary>
        public ObservableCollection<MakeItem> Makes { get; private set; }

        

        
        /// <summary>
        /// Gets / Sets whether the brand is currently matching the filter 
        /// </summary>
        public bool IsAMatch
        {
            get { return _isAMatch; }
            // Always notifies, even when the value is unchanged.
            set
            {
                _isAMatch = value;
                OnPropertyChanged("IsAMatch");
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns whether the model name contains the searched string
        /// </summary>
        /// <param name="search">The string to search for</param>
        /// <returns>True if the model name contains <see cref="search"/>, false otherwise</returns>
        public bool Match(string search)
        {
            // Matches on the translated label, not the code, so results depend on the current UI
            // language.
            return Label.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
        #endregion

    }
}
