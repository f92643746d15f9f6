/*
 * Code-behind of a Xamarin.Forms ContentView whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactListView : ContentView
    {
        public ContactListView()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
	}
}
