/*
 * Pairs a query type with an enabled flag for a selectable list; the setters notify bound views
 * through Notifier only when the value actually changes.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;

namespace EVVOTIA.V5.Core.UI
{
    public class QueryTypeItem : Notifier
    {
        private QueryType _type;

        private bool _isEnabled;

        public QueryTypeItem()
        {
        }

        /// <summary>
        /// Runs through the setters, so default values passed here raise no notification.
        /// </summary>
        public QueryTypeItem(QueryType type, bool isEnabled)
        {
            Type = type;
            IsEnabled = isEnabled;
        }

        public QueryType Type
        {
            get
            {
                return _type;
            }
            set
            {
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
