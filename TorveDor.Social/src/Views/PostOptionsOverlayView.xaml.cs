/*
 * Content view built from XAML that hands its Overlay and Popup elements to callers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Social.Views
{
    public partial class PostOptionsOverlayView : ContentView
    {
        public PostOptionsOverlayView()
        {
            // Loads the XAML, which assigns Overlay and Popup for the getters.
            InitializeComponent();
        }

        public View GetOverlay() => Overlay;
        public View GetPopup() => Popup;
    }
}
