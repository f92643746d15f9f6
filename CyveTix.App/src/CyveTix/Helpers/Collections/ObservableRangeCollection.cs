/*
 * Batches edits to an ObservableCollection. Each range method writes straight into the protected
 * Items list, which raises no per-item events, and then raises Count, Item[] and one
 * collection-changed event itself. Every method first runs the reentrancy check, so a call made
 * from inside a change handler throws instead of changing the list under that handler.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace CyveTix.Helpers.Collections
{
    /// <summary>
    /// An observable collection that adds, removes or replaces many items with one change
    /// notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds the items with one notification: a reset, or with Add one change that names them.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Reset)
        {
            // A null sequence changes nothing and raises nothing; an empty sequence also raises
            // nothing, because both events below need at least one added item.
            if (collection == null)
            {
                return;
            }

            CheckReentrancy();
            // The old Count is where the first new item lands: with three items present and two
            // added, the Add event reports start index 3.
            var startIndex = Count;
            // The items are gathered while they are read, so the sequence is enumerated only once
            // and the Add event can list exactly what was added.
            var added = new List<T>();
            foreach (var item in collection)
            {
                Items.Add(item);
                added.Add(item);
            }

            if (added.Count > 0 && notificationMode == NotifyCollectionChangedAction.Add)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
            }
            else if (added.Count > 0)
            {
                RaiseReset();
            }
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return;
            }

            CheckReentrancy();
            var removed = false;
            // A copy is iterated, so passing this collection itself, or a lazy view over it, does
            // not fail while items are being removed.
            foreach (var item in new List<T>(collection))
            {
                // Each entry removes only the first equal item; a reset is raised only when at
                // least one entry was found.
                removed |= Items.Remove(item);
            }

            if (removed)
            {
                RaiseReset();
            }
        }

        public void Replace(T item)
        {
            ReplaceRange(new[] { item });
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            CheckReentrancy();
            // A null sequence leaves the collection empty and still raises a reset.
            Items.Clear();
            if (collection != null)
            {
                foreach (var item in collection)
                {
                    Items.Add(item);
                }
            }

            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
