/*
 * Holds the options of one category and reports whether any of them is visible. When the item
 * collection raises OnChanged, AreThereAnyAvailableOptions is announced, so a group listening to
 * its categories can recompute its own flag. Sort reorders the items in place.
 */
using EVVOTIA.V5.Core.UI;
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using System.Linq;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class OptionCategoryViewModel : Notifier
    {
        public OptionCategoryViewModel()
        {
            OptionPackItems = new TrulyObservableCollection<OptionBuildViewModel>();
            OptionPackItems.OnChanged += OptionPackChanged;
        }

        private void OptionPackChanged()
        {
            // AreThereAnyAvailableOptions is computed rather than stored, so it has to be
            // announced whenever the items change.
            OnPropertyChanged("AreThereAnyAvailableOptions"); 
        }

        public string CategoryName { get; set; }

        private bool _showDetail;

        public bool ShowDetail
        {
            get { return _showDetail; }
            set
            {
                _showDetail = value;
                OnPropertyChanged("ShowDetail");
            }
        }

        public bool AreThereAnyAvailableOptions
        {
            get
            {
                // False when the collection is empty.
                return OptionPackItems.Any(x => x.IsVisible);
            }
        }

        public TrulyObservableCollection<OptionBuildViewModel> OptionPackItems { get; private set; }

        // Called when the data(OptionPackItem) is updated.
        public void Sort()
        {
            // Base items come first (true sorts before false when descending), then by State
            // ascending, then by Description; ToList fixes the order before the collection is
            // cleared below.
            var sorted = OptionPackItems.OrderByDescending(x => x.IsBase)
                                        .ThenBy(x => x.State)
                                        .ThenBy(x => x.Description)
                                        .ToList();
     
            // Clearing and re-adding keeps the same collection instance, so bindings and the
            // OnChanged handler stay attached.
            OptionPackItems.Clear();

            foreach (OptionBuildViewModel optionPack in sorted)
                OptionPackItems.Add(optionPack);
        }
    }
}
