using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace CyveTix.App.Views
{
    /// <summary>
    /// A full-screen popup that the user cannot close: no background tap, no hardware back. Its
    /// view model closes it.
    /// </summary>
    public class PopupUnclosableFullView : PopupPage
    {
        private readonly ContentView _theView = new ContentView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        public PopupUnclosableFullView()
        {
            CloseWhenBackgroundIsClicked = false;
            SetDynamicResource(BackgroundColorProperty, "PageBackground");
            Content = new Grid { Children = { _theView } };
        }

        public ContentView CurrentView
        {
            get => _theView.Content as ContentView;
            set => _theView.Content = value;
        }
    }
}
