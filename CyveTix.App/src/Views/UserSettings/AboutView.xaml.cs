/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled ahead.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyveTix.App.Views.UserSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentView
    {
        public AboutView()
        {
            // Builds the controls declared in the XAML; without it the view stays empty.
            InitializeComponent();
        }
    }
}
