namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// An option of a sorting list: its key and the text shown for it.
    /// </summary>
    public class SortingListViewItem<T>
    {
        public T Key { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
