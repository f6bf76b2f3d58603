using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Client.Core.Helpers
{
    /// <summary>
    /// ObservableCollection that adds ranges with one Reset notification. Given a comparer, every
    /// item is inserted at its sorted place, so the list stays ordered by it.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> comparer;

        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> items) : base(items)
        {
        }

        public ObservableRangeCollection(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        /// <summary>
        /// With a comparer, the index the caller gives is ignored, for Add and Insert alike.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (comparer != null)
            {
                index = 0;
                // "<= 0" puts a new item after its equals, so equal items keep the order they were
                // added in. Each insert is a linear scan.
                while (index < Count && comparer.Compare(this[index], item) <= 0)
                {
                    index++;
                }
            }

            base.InsertItem(index, item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                if (comparer == null)
                {
                    // Items is written directly, so no event fires per item; a single Reset at the
                    // end covers the whole range, even an empty one.
                    Items.Add(item);
                }
                else
                {
                    var index = 0;
                    while (index < Items.Count && comparer.Compare(Items[index], item) <= 0)
                    {
                        index++;
                    }
                    Items.Insert(index, item);
                }
            }
            RaiseReset();
        }

        public void ClearThenAddRange(IEnumerable<T> items)
        {
            // Clearing raises nothing of its own, so listeners never see the empty state, only the
            // one Reset after the refill.
            Items.Clear();
            AddRange(items);
        }

        public void ReplaceAllItems(IEnumerable<T> items)
        {
            ClearThenAddRange(items);
        }

        /// <summary>
        /// Sorts the items in place without raising change events; the caller refreshes its view.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            ((List<T>)Items).Sort(comparer);
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the indexer's property name, which bindings watch.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
