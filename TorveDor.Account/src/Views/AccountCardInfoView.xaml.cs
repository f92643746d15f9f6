/*
 * Code-behind for a XAML-defined content view whose constructor only loads its markup.
 */
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using TorveDor.Account.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountCardInfoView : ContentView
    {
        public AccountCardInfoView()
        {
            // Builds the child controls from the compiled XAML; without this call the view stays
            // empty.
            InitializeComponent();
        }
    }
}
