/*
 * Builds ChatAddRequestView's content from XAML compiled at build time; its constructor does
 * nothing but load that markup.
 */
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;


namespace TorveDor.Request.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatAddRequestView : ContentView
    {
        public ChatAddRequestView()
        {
            InitializeComponent();
        }
    }
}
