/*
 * Carries what a web viewer with a navigation button needs: the content, a title, the button's
 * text and the view model type to open.
 */
using System;

namespace CyveTix.App.ViewModels.WebViewer
{
    /// <summary>
    /// A page (an address, or HTML) with a button under it that opens another screen.
    /// </summary>
    public class NavigationWebViewerNavigationParameter
    {
        /// <summary>
        /// Each constructor sets one content source and leaves the other null. Uri is null for HTML
        /// pages, and Html is null for addresses.
        /// </summary>
        public NavigationWebViewerNavigationParameter(Uri uri, string title, string navigationButtonText, Type navigationViewModel)
        {
            Uri = uri;
            Title = title;
            NavigationButtonText = navigationButtonText;
            NavigationViewModel = navigationViewModel;
        }

        public NavigationWebViewerNavigationParameter(string html, string title, string navigationButtonText, Type navigationViewModel)
        {
            Html = html;
            Title = title;
            NavigationButtonText = navigationButtonText;
            NavigationViewModel = navigationViewModel;
        }

        public Uri Uri { get; }

        public string Html { get; }

        public string Title { get; }

        public string NavigationButtonText { get; }

        public Type NavigationViewModel { get; }
    }
}
