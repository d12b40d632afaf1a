/*
 * Pairs a shared-model database type with an enabled flag for display in a list; each setter
 * notifies bound views through Notifier only on an actual change.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using EVVOTIA.V5.Shared.Model;
using System;

namespace EVVOTIA.V5.Core.UI
{
    public class DatabaseTypeItem : Notifier
    {
        private DatabaseType _type;
        private bool _isEnabled;

        public DatabaseTypeItem()
        {
        }

        /// <summary>
        /// Uses the setters, so passing the default type or false raises no notification because
        /// the fields already hold those values.
        /// </summary>
        public DatabaseTypeItem(DatabaseType type, bool isEnabled)
        {
            Type = type;
            IsEnabled = isEnabled;
        }

        public DatabaseType Type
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
