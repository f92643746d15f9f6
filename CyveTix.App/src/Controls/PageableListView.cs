/*
 * A list that drives paging from scrolling. Every ItemAppearing event is checked, and when the
 * appearing row is the last one in ItemsSource, NextPageCommand runs with a null parameter. The
 * control never sets IsEndOfList or IsRetrievingNextPage itself; the bound view model must raise
 * them to stop repeated or finished requests.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A list that asks for its next page (NextPageCommand) when its last row appears, until IsEndOfList.
    /// </summary>
    public class PageableListView : BaseListView
    {
        public static readonly BindableProperty IsEndOfListProperty = BindableProperty.Create(nameof(IsEndOfList), typeof(bool), typeof(PageableListView), false);

        public bool IsEndOfList
        {
            get => (bool)GetValue(IsEndOfListProperty);
            set => SetValue(IsEndOfListProperty, value);
        }

        public static readonly BindableProperty IsRetrievingNextPageProperty = BindableProperty.Create(nameof(IsRetrievingNextPage), typeof(bool), typeof(PageableListView), false);

        public bool IsRetrievingNextPage
        {
            get => (bool)GetValue(IsRetrievingNextPageProperty);
            set => SetValue(IsRetrievingNextPageProperty, value);
        }

        public static readonly BindableProperty NextPageCommandProperty = BindableProperty.Create(nameof(NextPageCommand), typeof(ICommand), typeof(PageableListView), null);

        public ICommand NextPageCommand
        {
            get => (ICommand)GetValue(NextPageCommandProperty);
            set => SetValue(NextPageCommandProperty, value);
        }

        public PageableListView()
        {
            ItemAppearing += (sender, e) =>
            {
                // The cheap guards come first, so the list lookup runs only when a page could
                // actually be requested.
                if (IsEndOfList || IsRetrievingNextPage || NextPageCommand == null || !IsPageEdge(e.Item))
                {
                    return;
                }

                if (NextPageCommand.CanExecute(null))
                {
                    NextPageCommand.Execute(null);
                }
            };
        }

        /// <summary>
        /// The row whose appearing asks for the next page: the last one.
        /// </summary>
        protected virtual bool IsPageEdge(object item)
        {
            var items = ItemsSource as System.Collections.IList;
            // An ItemsSource that is not an IList, or is empty, never triggers paging.
            if (items == null || items.Count == 0)
            {
                return false;
            }

            var last = items[items.Count - 1];
            // With grouping, the outer list holds groups, so the edge is the last row of the last
            // group. For groups [a, b] and [c, d], only d triggers, and an empty last group
            // triggers nothing.
            if (IsGroupingEnabled && last is System.Collections.IList group)
            {
                return group.Count > 0 && Equals(group[group.Count - 1], item);
            }
            return Equals(last, item);
        }

    }
}
