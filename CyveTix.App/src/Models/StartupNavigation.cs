/*
 * Describes what to open at startup: either an entity name or a page type, plus an optional
 * parameter and division. Each instance starts with its own empty list of navigation items.
 */
using System.Collections.Generic;

namespace CyveTix.App.Models
{
    public class StartupNavigation
    {
        /// <summary>
        /// This constructor leaves PageToShow null, and the other leaves EntityToShow null.
        /// </summary>
        public StartupNavigation(string entityToShow, object parameter = null)
        {
            EntityToShow = entityToShow;
            Parameter = parameter;
            NavigationStack = new List<NavigationItem>();
        }

        public StartupNavigation(System.Type pageToShow, object parameter = null)
        {
            PageToShow = pageToShow;
            Parameter = parameter;
            NavigationStack = new List<NavigationItem>();
        }
        public string EntityToShow { get; }
        public System.Type PageToShow { get; }
        public object Parameter { get; }
        /// <summary>
        /// The list reference is get-only, but items can still be added to it.
        /// </summary>
        public List<NavigationItem> NavigationStack { get; }
        public int? Division { get; set; }
    }
}
