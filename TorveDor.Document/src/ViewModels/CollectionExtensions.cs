using System;
using System.Collections.ObjectModel;

namespace TorveDor.Document.ViewModels
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// Removes every item that matches, as List.RemoveAll does, one change notification per
        /// item; returns how many were removed.
        /// </summary>
        public static int RemoveAll<T>(this ObservableCollection<T> collection, Predicate<T> match)
        {
            var removed = 0;
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                if (match(collection[i]))
                {
                    collection.RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }
    }
}
