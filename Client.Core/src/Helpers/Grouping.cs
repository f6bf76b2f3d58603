using System.Collections.Generic;

namespace Client.Core.Helpers
{
    /// <summary>
    /// A list of items under one key, for grouped lists (form history by day, forms by section).
    /// </summary>
    public class Grouping<TKey, TItem> : ObservableRangeCollection<TItem>
    {
        public Grouping(TKey key, IEnumerable<TItem> items)
        {
            Key = key;
            AddRange(items);
        }

        public TKey Key { get; private set; }
    }
}
