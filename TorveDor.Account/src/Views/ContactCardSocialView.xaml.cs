/*
 * Code-behind for a Xamarin.Forms view whose layout is XAML, compiled at build time; it adds no
 * logic.
 */
using CyveTix;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactCardSocialView : ContentView
    {
        public ContactCardSocialView()
        {
            // Builds the XAML-declared children; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
