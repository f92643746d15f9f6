/*
 * Callback that a sorting list view calls with the newly chosen sorting option.
 */
namespace CyveTix.App.Controls.ViewModels
{
	public interface ISortingListViewDelegate<T>
	{
		void SortingChanged(SortingListViewItem<T> option);
	}
}
