/*
 * Code-behind for a Xamarin.Forms content view whose XAML is compiled.
 */
using CyveTix.App.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.Pin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPinView : ContentView
    {
        public ForgotPinView()
        {
            // Builds the children declared in the XAML markup.
            InitializeComponent();
        }
    }
}
