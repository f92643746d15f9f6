using System;
using CyveTix.Helpers.Collections;

namespace TorveDor.Request.HourEntry.Helpers.Collections
{
    /// <summary>
    /// A group of list rows for one day; the day orders the groups.
    /// </summary>
    public class GroupingDateCollection<T> : GroupingCollection<T>
    {
        public GroupingDateCollection(string groupHeader, DateTime groupedDate) : base(groupHeader)
        {
            GroupedDate = groupedDate;
        }

        public DateTime GroupedDate { get; }
    }
}
