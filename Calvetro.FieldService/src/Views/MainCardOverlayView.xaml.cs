using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    /// <summary>
    /// The action menu of a job card: signing, the sign list, material, hours, photos and requests. Its view model shows and hides it by animating the backdrop and the popup.
    /// </summary>
    public partial class MainCardOverlayView : ContentView
    {
        public MainCardOverlayView()
        {
            InitializeComponent();
        }

        public VisualElement GetOverlay() => overlay;

        public VisualElement GetPopup() => popup;
    }
}
