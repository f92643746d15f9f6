using System.Collections.Generic;

namespace CyveTix.Helpers.Collections
{
    /// <summary>
    /// One group of a grouped list: the items of the group plus the header text the list shows
    /// above them.
    /// </summary>
    public class GroupingCollection<T> : ObservableRangeCollection<T>
    {
        public GroupingCollection(string groupHeader)
        {
            GroupHeader = groupHeader;
        }

        public GroupingCollection(string groupHeader, IEnumerable<T> items) : base(items)
        {
            GroupHeader = groupHeader;
        }

        public string GroupHeader { get; }
    }
}
