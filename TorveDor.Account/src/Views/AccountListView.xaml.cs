/*
 * Code-behind for a Xamarin.Forms view whose XAML is compiled at build time.
 */
using CyveTix.App;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountListView : ContentView
    {
        public AccountListView()
        {
            // Builds the XAML-declared content, which is absent until this runs.
            InitializeComponent();

        }
    }
}
