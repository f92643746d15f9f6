/*
 * Code-behind for a XAML content view whose constructor builds the controls declared in its
 * compiled markup.
 */
using CyveTix.App.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CredentialsView : ContentView
    {
        public CredentialsView()
        {
            // Without this call, the view's declared controls are never created and it renders
            // empty.
            InitializeComponent();
        }
    }
}
