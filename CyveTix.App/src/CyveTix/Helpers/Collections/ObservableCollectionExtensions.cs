using System;
using System.Collections.ObjectModel;

namespace CyveTix.Helpers.Collections
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Removes every item that matches, each with its own change notification.
        /// </summary>
        public static void RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (match(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }
    }
}
