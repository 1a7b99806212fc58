/*
 * An ObservableCollection that adds, removes or replaces many items with one Reset notification
 * instead of one notification per item.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Modbus.Infrastructure.Presentation.ViewModels
{
    internal class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> collection)
        {
            ArgumentNullException.ThrowIfNull(collection);
            // CheckReentrancy throws if a CollectionChanged handler tries to change the collection
            // during a notification, and it runs before any item is touched.
            CheckReentrancy();
            // Writing to the inner Items list raises no per-item events, so only the single Reset
            // at the end reports the change, even when the input is empty.
            foreach (var item in collection)
                Items.Add(item);
            OnReset();
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            ArgumentNullException.ThrowIfNull(collection);
            CheckReentrancy();
            // ToList takes a snapshot first, so passing this collection itself is not enumerated
            // while it shrinks; Remove drops one equal match per item and skips absent ones.
            foreach (var item in collection.ToList())
                Items.Remove(item);
            OnReset();
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            ArgumentNullException.ThrowIfNull(collection);
            CheckReentrancy();
            // The input is copied before Clear, so passing this collection's own items keeps them
            // rather than emptying the source first.
            var items = collection.ToList();
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            OnReset();
        }

        private void OnReset()
        {
            // Count and Item[] are announced as for a single change; Reset then tells listeners to
            // re-read the whole list.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
