namespace CyveTix.App.Helpers
{
    /// <summary>
    /// SearchAll is the default value; SearchMy limits results to the current user.
    /// </summary>
    public enum SearchOption
    {
        SearchAll,
        SearchMy,

        // Names screens use: All is the plain search; the others are the second way to search,
        // which those screens label themselves (SearchOverlayViewModel.SearchMyLabel).
        All = SearchAll,
        Equal = SearchMy,
        TitleAndContent = SearchMy,
        SearchInDetails = SearchMy,
    }
}
