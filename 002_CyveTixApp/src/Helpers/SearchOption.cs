namespace CyveTix.App.Helpers
{
    /// <summary>
    /// SearchAll is the default value; SearchMy limits results to the current user.
    /// </summary>
    public enum SearchOption
    {
        SearchAll,
        SearchMy,
    }
}
