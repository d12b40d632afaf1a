/*
 * Holds one schema entry with its display name, value and numeric ID, and calls OnPropertyChanged
 * when its match flag or selection state is set so that bound views can update.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System;

namespace EVVOTIA.V5.Custom.UI
{
    public class SchemaNameItem : Notifier
    {
        private bool _isSelected;
        private bool _isAMatch;
        public string Name { get; set; }
        public string Value { get; set; }
        public Int32 SchemaID { get; set; }

        /// <summary>
        /// The setter calls OnPropertyChanged on every assignment, even when the value stays the
        /// same, unlike IsSelected.
        /// </summary>
        public bool IsAMatch
        {
            get
            {
                return _isAMatch;
            }
            set
            {
                _isAMatch = value;
                OnPropertyChanged("IsAMatch");
            }
        }

        public virtual Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Guard so that a notification fires only on a real change.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// These accessors return the stored properties as they are.
        /// </summary>
        public Int32 SelectedSchemaID()
        {
            return SchemaID;
        }
        public string SelectedSchemaName()
        {
            return Name;
        }

        public string SelectedSchemaValue()
        {
            return Value;
        }
    }
}
