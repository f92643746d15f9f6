/*
 * Code-behind for a XAML-compiled view that only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeView : ContentView
    {
        public WelcomeView()
        {
            // Creates the elements declared in XAML; none exist before this call.
            InitializeComponent();
        }
    }
}
