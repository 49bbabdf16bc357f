using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FenneTor
{
    /// <summary>
    /// This Helper class groups items under a key.
    /// </summary>
    public class Grouping<TK, T> : ObservableCollection<T>
    {
        /// <summary>
        /// Key is set once in the constructor.
        /// </summary>
        public TK Key { get; private set; }

        public Grouping(TK key, IEnumerable<T> items)
        {
            Key = key;
            // Adds to the inner Items list, so no change notifications are raised during
            // construction.
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
