using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// An observable list that holds each item once: adding an item equal to one already in the
    /// list (by the comparer) updates that one with the update function instead.
    /// </summary>
    public class ObservableListCollection<T> : ObservableCollection<T>
    {
        private readonly IEqualityComparer<T> _comparer;
        private readonly Func<T, T, bool> _update;

        public ObservableListCollection(IEnumerable<T> items, IEqualityComparer<T> comparer, Func<T, T, bool> update)
            : base(items ?? Enumerable.Empty<T>())
        {
            _comparer = comparer ?? EqualityComparer<T>.Default;
            _update = update;
        }

        protected override void InsertItem(int index, T item)
        {
            var existing = Items.FirstOrDefault(x => _comparer.Equals(x, item));
            if (existing != null && _update != null && _update(existing, item))
            {
                return;
            }

            base.InsertItem(index, item);
        }
    }
}
