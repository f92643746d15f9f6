/*
 * Code-behind for a Xamarin.Forms view whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperCredentialsView : ContentView
    {
        public DeveloperCredentialsView()
        {
            // Builds the XAML-declared controls; they are unset until this runs.
            InitializeComponent();
        }
    }
}
