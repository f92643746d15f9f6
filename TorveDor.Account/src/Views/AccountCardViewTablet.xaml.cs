/*
 * Code-behind that builds a Xamarin.Forms content view from its XAML, which is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AccountCardViewTablet : ContentView
    {
        public AccountCardViewTablet()
        {
            // Without this call the content declared in the XAML is never created.
            InitializeComponent ();
        }
    }
}
