/*
 * Code-behind for a content view whose layout is compiled from XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactCardViewTablet : ContentView
    {
        #region Constructors

        public ContactCardViewTablet()
        {
            // Builds the view's content from its XAML; without this call the view stays empty.
            InitializeComponent();
        }

        #endregion
    }
}
