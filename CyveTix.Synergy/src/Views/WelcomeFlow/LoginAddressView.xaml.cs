/*
 * Code-behind for a Xamarin.Forms view whose XAML layout is compiled at build time.
 */
namespace CyveTix.Synergy.Views.WelcomeFlow
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginAddressView : ContentView
    {
        public LoginAddressView()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
