/*
 * Sorts option view models into named categories, creating a category the first time its title
 * appears. The title for each option comes from the GetCategory extension.
 * AreThereAnyAvailableOptions is true when any category has a visible option, and is announced
 * whenever the category collection raises OnChanged. Sort orders the categories by name.
 */
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using log4net;
using System.Linq;
using System.Reflection;

namespace EVVOTIA.V5.Core.UI.OptionViewer
{
    public class OptionGroupViewModel : Notifier
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public OptionGroupViewModel()
        {
            OptionCategoryItems = new TrulyObservableCollection<OptionCategoryViewModel>();
            OptionCategoryItems.OnChanged += OptionCategoryItems_CollectionChanged;
        }

        void OptionCategoryItems_CollectionChanged()
        {
            OnPropertyChanged("AreThereAnyAvailableOptions");
        }

        public string GroupName { get; set; }

        public bool AreThereAnyAvailableOptions
        {
            get { return OptionCategoryItems.Any(x => x.AreThereAnyAvailableOptions); }
        }

        public TrulyObservableCollection<OptionCategoryViewModel> OptionCategoryItems { get; private set; }

        public void Add(OptionBuildViewModel option)
        {
            // Categories are matched by exact string equality, so two options whose category
            // resolves to "Colour" share one category.
            string title = option.Option.GetCategory();
            var category = OptionCategoryItems.FirstOrDefault(c => c.CategoryName == title);

            if (category == null)
            {
                category = new OptionCategoryViewModel { CategoryName = title };
                OptionCategoryItems.Add(category);
            }

            category.OptionPackItems.Add(option);
        }

        public void Remove(OptionBuildViewModel option)
        {           
            // The category is worked out again from the option, so it must give the same title as
            // when the option was added or the option is not found.
            var title = option.Option.GetCategory();
            var category = OptionCategoryItems.FirstOrDefault(c => c.CategoryName == title);

            // If no category has that title nothing happens; a category left empty stays in the
            // collection.
            if(category != null)
            {
                category.OptionPackItems.Remove(option);
            }
        }

        // Called when the data(OptionCategoryItems) is updated.
        public void Sort()
        {
            // Orders by CategoryName with the default string comparer; ToList fixes the order
            // before clearing.
            var sorted = OptionCategoryItems.OrderBy(c => c.CategoryName).ToList();

            OptionCategoryItems.Clear();

            foreach (OptionCategoryViewModel optionCategory in sorted)
                OptionCategoryItems.Add(optionCategory);
        }

    }
}
