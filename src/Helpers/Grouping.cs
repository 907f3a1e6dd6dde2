/*
 * Keyed observable collection for grouped lists. The constructor fills the inner Items directly,
 * so building it raises no change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Evvonia.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
