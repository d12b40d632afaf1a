/*
 * Checks that TrulyObservableCollection raises OnChanged when items are added or removed and when
 * an item it holds changes a property, and that it stops listening to an item once it is removed.
 */
using EVVOTIA.V5.Shared.UI.BaseVM;
using EVVOTIA.V5.Shared.UI.BaseVM.ViewModel;
using Xunit;

namespace EVVOTIA.V5.Shared.UI.BaseVM.Tests
{
    public class CollectionTests
    {
        private class Item : Notifier
        {
            public void Rename()
            {
                OnPropertyChanged("Name");
            }
        }

        [Fact]
        public void ChangesOfTheItemsHeldAreReported()
        {
            var changes = 0;
            var item = new Item();
            var items = new TrulyObservableCollection<Item>();
            items.OnChanged += () => changes++;

            items.Add(item);
            item.Rename();
            items.Remove(item);
            item.Rename();

            // The Add, the rename while held and the Remove make three; the rename after removal
            // is not counted.
            Assert.Equal(3, changes);
        }
    }
}
