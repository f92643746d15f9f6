/*
 * Builds a compiled XAML view and hands its password entry to the code that hosts it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordView : ContentView
    {
        public ChangePasswordView()
        {
            // Creates the XAML elements, so PasswordEntry stays null until this runs.
            this.InitializeComponent();
        }

        public Entry GetPasswordEntry()
        {
            return PasswordEntry;
        }
    }
}
