using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ChatApp.CrossPlatform.Shared
{
    /// <summary>
    /// Grouping is a grouped observable collection that inherits from ObservableCollection
    /// It holds the items that share the same key.
    /// </summary>
    /// <typeparam name="K">the key type of the group</typeparam>
    /// <typeparam name="T">the item type of the group</typeparam>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            // Adds straight to the inner Items list, so no collection-changed events fire during
            // construction.
            Items.AddRange(items);
        }
    }
}
