/*
 * Code-behind for a reusable content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactCardView : ContentView
    {
        public ContactCardView()
        {
            // Builds the view's elements from its XAML; without this call the view is empty.
            InitializeComponent();
        }
    }
}
