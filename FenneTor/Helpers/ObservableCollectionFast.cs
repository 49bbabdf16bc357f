/*
 * Collection that adds many items with a single change notification: AddRange writes straight into
 * the inner Items list, then raises the Count and indexer property changes and one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace FenneTor.Helpers
{
    /// <summary>
    /// ObservableCollection whose AddRange raises one Reset instead of one Add per item.
    /// </summary>
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            // Throws when called from a CollectionChanged handler while other handlers are still
            // listening.
            CheckReentrancy();
            foreach (var item in items)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
