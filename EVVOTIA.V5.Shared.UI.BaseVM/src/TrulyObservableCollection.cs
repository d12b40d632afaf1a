/*
 * Extends ObservableCollection so that listeners also hear of edits inside items: the overrides
 * keep each held item subscribed to ItemPropertyChanged, any item property change becomes a Reset,
 * and OnChanged follows every collection change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EVVOTIA.V5.Shared.UI.BaseVM
{
    /// <summary>
    /// An observable collection that also reports a change (Reset) when a property of one of its
    /// items changes; OnChanged is raised after each change.
    /// </summary>
    public class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event Action OnChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            // Each insertion adds one subscription, so an item inserted twice is subscribed twice
            // and one of its property changes then raises two Resets.
            item.PropertyChanged += ItemPropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is unsubscribed before the replacement, while this[index] still returns
            // it.
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += ItemPropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= ItemPropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Unsubscribing has to come before base.ClearItems, which empties the collection and
            // leaves nothing to walk.
            foreach (var item in this)
            {
                item.PropertyChanged -= ItemPropertyChanged;
            }
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            OnChanged?.Invoke();
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender and property name are dropped, so listeners only learn that something
            // changed and must read the list again.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
