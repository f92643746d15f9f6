/*
 * Code-behind for a welcome-flow view whose XAML markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace CyveTix.Synergy.Views.WelcomeFlow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeView
    {
        public WelcomeView()
        {
            // Builds the markup's element tree; elements named in XAML stay null until this runs.
            InitializeComponent();
        }
    }
}
