/*
 * Content view whose whole layout is defined in its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.WelcomeFlow
{
    public partial class DeveloperCredentialsView : ContentView
    {
        public DeveloperCredentialsView()
        {
            // Builds the controls declared in XAML, so nothing can use them earlier.
            InitializeComponent();
        }
    }
}
