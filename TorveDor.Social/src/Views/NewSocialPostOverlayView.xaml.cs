/*
 * Builds its compiled XAML layout on construction, then gives callers its Overlay and Popup views
 * through two getters.
 */
using CyveTix.App.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSocialPostOverlayView : ContentView
    {
        public NewSocialPostOverlayView()
        {
            // Runs before either getter can be called, so both views exist first.
            InitializeComponent();
        }

        public View GetOverlay()
        {
            return Overlay;
        }

        public View GetPopup()
        {
            return Popup;
        }
    }
}
