/*
 * Groups schema entries under one subject name for searchable display.
 */
using EVVOTIA.V5.Shared.UI.BaseVM.Interface;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Collections.ObjectModel;

namespace EVVOTIA.V5.Custom.UI
{
    public class SubjectNameItem : Notifier, ISearchableItem
    {
        private bool _isAMatch;
        public SubjectNameItem()
        {
            // The collection is created here so callers can add schema entries right after
            // construction without a null check.
            SchemaNames = new ObservableCollection<SchemaNameItem>();
        }
        public string SubjectNameText { get; set; }
        public ObservableCollection<SchemaNameItem> SchemaNames { get; set; }
        public bool IsAMatch
        {
            get
            {
                return _isAMatch;
            }
            set
            {
                // Notifies on every assignment, not only on a change.
                _isAMatch = value;
                OnPropertyChanged("IsAMatch");
            }
        }
    }
}
