/*
 * XAML-compiled content view that only builds its markup and hands its embedded WebView to
 * callers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OAuthLoginView : ContentView
    {
        public OAuthLoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers get the displayed control itself, not a copy.
        /// </summary>
        public WebView GetWebView() => Webbie;
    }
}
