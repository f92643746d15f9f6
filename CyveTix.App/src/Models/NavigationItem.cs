/*
 * Pairs a page type with an optional navigation parameter, which defaults to null when omitted.
 */
namespace CyveTix.App.Models
{
    public class NavigationItem
    {
        public NavigationItem(System.Type page, object parameter = null)
        {
            Page = page;
            Parameter = parameter;
        }

        public System.Type Page { get; set; }
        public object Parameter { get; set; }
    }
}
