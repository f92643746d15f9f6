/*
 * Content view whose layout comes from its XAML file, which the attribute compiles at build time.
 */
using CyveTix.App;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCardViewSimpleTablet : ContentView
    {
        public AccountCardViewSimpleTablet()
        {
            // Builds the XAML-defined content; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
