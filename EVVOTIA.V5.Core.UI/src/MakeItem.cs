using System;
using System.Linq;

using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// A make whose selection is derived from its models: true if all are selected, null if some
    /// are, false if none.
    /// </summary>
    public class MakeItem : Notifier, ISearchableItem, ISearchableItem2
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the MakeItem class
        /// </summary>
        public MakeItem()
        {
            Models = new TrulyObservableCollection<ModelItem>();
            Models.OnChanged += OnModelsChanged;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MakeItem()
        {
            // Detaches the handler when the finalizer runs; this does not happen at a predictable
            // time.
            Models.OnChanged -= OnModelsChanged;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// A flag indicating if this item is a match in the search
        /// </summary>
        private bool _isAMatch;

        #endregion

        #region Public properties

        /// <summary>
        /// Get / set the name of the make
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets / sets the EVVOTIA id of the car
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets the list of car models for this make
        /// </summary>
        public TrulyObservableCollection<ModelItem> Models { get; private set; }

        /// <summary>
        /// Gets / sets whether the checkbox for the make is selected
        /// </summary>
        public bool? IsSelected
        {
            get
            {
                // Selected if all models are selected
                if (Models.All(m => m.IsSelected))
                {
                    return true;
                }

                // Part-selected if some models are selected
                if (Models.Count(m => m.IsSelected) > 0)
                {
                    return null;
                }

                // If we get here, none of the models are selected, so the make is not selected
                return false;
            }
            // Setting null throws, because Value is read on a null nullable; only true or false
            // may be assigned.
            set
            {
                // Change the selection of all models to match the selection of the manufacturer
                foreach (var model in Models)
                {
                    // Each model raises its own change, which reaches OnModelsChanged, so
                    // IsSelected may be notified several times during one set.
                    model.IsSelected = value.Value;
                }
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets / Sets whether the brand is currently matching the filter 
        /// </summary>
        public bool IsAMatch
        {
            get { return _isAMatch; }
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
            return Name.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Any change inside the models collection can change the derived tri-state, so the binding
        /// is refreshed.
        /// </summary>
        private void OnModelsChanged()
        {
            OnPropertyChanged("IsSelected");
        }

        #endregion

    }
}
