/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CredentialsView : ContentView
    {
        public CredentialsView()
        {
			// Loads the XAML-defined children; without this call the view stays empty.
			InitializeComponent ();
        }
    }
}
