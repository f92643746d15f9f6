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

        private string _groupHeader;
        private string _groupSubHeader;

        /// <summary>
        /// A smaller text beside the header, such as the unit of the values in the group.
        /// </summary>
        public string GroupSubHeader
        {
            get => _groupSubHeader;
            set
            {
                if (_groupSubHeader == value)
                {
                    return;
                }

                _groupSubHeader = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(GroupSubHeader)));
            }
        }

        public string GroupHeader
        {
            get => _groupHeader;
            set
            {
                if (_groupHeader == value)
                {
                    return;
                }

                _groupHeader = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(GroupHeader)));
            }
        }
    }
}
