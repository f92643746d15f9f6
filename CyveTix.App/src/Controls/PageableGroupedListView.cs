using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A grouped list that asks for its next page when the last row of its last group appears.
    /// </summary>
    public class PageableGroupedListView : PageableListView
    {

        public PageableGroupedListView()
        {
            IsGroupingEnabled = true;
        }

    }
}
