/*
 * Hooks that let an object follow a page as it appears and disappears.
 */
namespace CyveTix.App.Helpers
{
	public interface IPageLifeCylceEvents
	{
		void OnAppearing();
		void OnDisappearing();
	}
}
