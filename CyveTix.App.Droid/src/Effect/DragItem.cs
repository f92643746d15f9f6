namespace CyveTix.App.Droid.Effect
{
    /// <summary>
    /// The row being dragged in a DragListAdapter: its item, its view, the source index it started
    /// at, and where it is now as a list row (Position) and as a source index (Index).
    /// </summary>
    public class DragItem : Java.Lang.Object
    {
        private int _position;

        public DragItem(int index, Android.Views.View view, object item, int position)
        {
            OriginalIndex = index;
            Index = index;
            View = view;
            Item = item;
            _position = position;
        }

        public int OriginalIndex { get; }

        public int Index { get; private set; }

        public Android.Views.View View { get; }

        public object Item { get; }

        /// <summary>
        /// Moving the row moves its source index by the same number of rows.
        /// </summary>
        public int Position
        {
            get => _position;
            set
            {
                Index += value - _position;
                _position = value;
            }
        }
    }
}
