/*
 * Plain data holder that pairs a caption with a project description, both settable.
 */
namespace CyveTix.App.Models
{
    public class FilterListItem
    {
        public string Caption
        {
            get;
            set;
        }

        public string ProjectDescription
        {
            get;
            set;
        }
    }
}
