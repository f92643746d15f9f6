/*
 * Code-behind for a Xamarin.Forms view whose layout is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Account.Views
{
    public partial class EditContactView : ContentView
    {
        public EditContactView()
        {
            InitializeComponent();
        }
    }
}
