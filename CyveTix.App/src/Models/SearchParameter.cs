namespace CyveTix.App.Models
{
    /// <summary>
    /// This class is used to contain parameters passed from a home screen
    /// directly to a search result list - the list can open a specific search parameter
    /// </summary>
    public class SearchParameter
    {
        /// <summary>
        /// Text to search for immediately when the list opens.
        /// </summary>
        public string SearchTerm
        {
            get;
            set;
        }

        public CyveTix.App.Helpers.SearchOption Option
        {
            get;
            set;
        }
    }
}
