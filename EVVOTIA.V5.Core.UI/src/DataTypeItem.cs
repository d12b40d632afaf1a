/*
 * Pairs a query-wizard data type with an enabled flag for display in a selectable list, notifying
 * bound views through Notifier.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using DataType = EVVOTIA.V5.Core.UI.ChooseQueryWizard.ViewModel.DataType;

namespace EVVOTIA.V5.Core.UI
{
    public class DataTypeItem : Notifier
    {
        private DataType _type;

        private bool _isEnabled;

        public DataTypeItem()
        {
        }

        /// <summary>
        /// Goes through the property setters, and the fields start at their defaults, so passing
        /// the default type or false raises no notification here.
        /// </summary>
        public DataTypeItem(DataType type, bool isEnabled)
        {
            Type = type;
            IsEnabled = isEnabled;
        }

        public DataType Type
        {
            get
            {
                return _type;
            }
            set
            {
                // Compares before storing, so an unchanged type raises nothing.
                if (value != _type)
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }
    }
}
