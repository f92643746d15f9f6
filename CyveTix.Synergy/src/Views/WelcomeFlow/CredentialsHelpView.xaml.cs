/*
 * Xamarin.Forms content view whose code-behind only builds its layout from the paired XAML.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    public partial class CredentialsHelpView : ContentView
    {
        public CredentialsHelpView()
        {
            // Creates the XAML-declared elements; named children are null until this runs.
            InitializeComponent();
        }
    }
}
