/*
 * Holds a compiled XAML login view whose FocusUserName asynchronously moves keyboard focus to the
 * user name field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginCredentialView : ContentView
    {
        public LoginCredentialView()
        {
            InitializeComponent();
        }

        public void FocusUserName()
        {
            // The focus is queued for the UI thread, so it happens after this method returns, and
            // callers on any thread may use it.
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                UserNameField.Focus();
            });
        }

    }
}
