/*
 * Code-behind for a content view whose XAML markup is compiled ahead and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSelectionView : ContentView
    {
        public LoginSelectionView()
        {
            // Builds the elements declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
