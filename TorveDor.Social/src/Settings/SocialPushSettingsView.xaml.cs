/*
 * Code-behind for a Xamarin.Forms content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SocialPushSettingsView : ContentView
    {
        public SocialPushSettingsView()
        {
            // Builds the XAML-declared content into this view.
            InitializeComponent();
        }
    }
}
