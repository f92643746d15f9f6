/*
 * Hands callers the XAML-built Listig list view and focuses ReplyBox, which only exists after
 * InitializeComponent builds the layout.
 */
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.Chat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatCardView : ContentView
    {
        public ChatCardView()
        {
            InitializeComponent();
        }

        public ListView GetListView()
        {
            return Listig;
        }

        public void GiveFocusToReply()
        {
            // Focus is posted to the main thread because UI controls must be touched there, so
            // callers may invoke this from any thread.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ReplyBox.Focus();
            });
        }
    }
}
