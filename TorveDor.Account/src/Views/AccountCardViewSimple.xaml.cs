/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCardViewSimple : ContentView
    {
        public AccountCardViewSimple()
        {
            // This method is generated from the paired XAML; without this call the view shows no
            // content.
            InitializeComponent();
        }
    }
}
