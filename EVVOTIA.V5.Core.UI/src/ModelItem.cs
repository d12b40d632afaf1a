using System;

using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;

namespace EVVOTIA.V5.Core.UI
{
    /// <summary>
    /// A model shown under a make, whose checkbox state drives the make's tri-state selection.
    /// </summary>
    public class ModelItem : Notifier, ISearchableItem2
    {
        #region Private fields

        private bool _isSelected;

        #endregion

        #region Public properties
        
        /// <summary>
        /// Get / set the name of the model
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets / sets the EVVOTIA id of the model
        /// </summary>
        public string Id { get; set; }

        public string MakeId { get; set; }

        public string CountryEvvotiaCode { get; set; }
        
        /// <summary>
        /// Gets / sets whether the checkbox for the model is selected
        /// </summary>
        public virtual bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            // Returns early on an equal value so bindings and listeners are not notified of
            // non-changes.
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns whether the model name contains the searched string
        /// </summary>
        /// <param name="search">The string to search for</param>
        /// <returns>True if the model name contains search, false otherwise</returns>
        public bool Match(string search)
        {
            // Case-insensitive substring search in the current culture; a null Name throws here.
            return Name.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Sets the state and notifies even when unchanged, and does not go through the virtual
        /// IsSelected setter, so subclass overrides and their events are bypassed.
        /// </summary>
        public void SetIsSelected(bool value)
        {
            _isSelected = value;
            OnPropertyChanged("IsSelected");
        }

        #endregion

    }
}
