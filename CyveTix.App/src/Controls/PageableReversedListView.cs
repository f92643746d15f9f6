using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A list with the newest rows at the bottom (a chat): the next, older page is asked for when the first row appears.
    /// </summary>
    public class PageableReversedListView : PageableListView
    {
        public static readonly BindableProperty RefreshAllowedProperty = BindableProperty.Create(nameof(RefreshAllowed), typeof(bool), typeof(PageableReversedListView), true);

        public bool RefreshAllowed
        {
            get => (bool)GetValue(RefreshAllowedProperty);
            set => SetValue(RefreshAllowedProperty, value);
        }

        protected override bool IsPageEdge(object item)
        {
            var items = ItemsSource as System.Collections.IList;
            return items != null && items.Count > 0 && Equals(items[0], item);
        }

    }
}
