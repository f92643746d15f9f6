using Xamarin.Forms;

namespace Calvetro.FieldService.Views
{
    /// <summary>
    /// The menu of a job card's other views: history, related jobs, documents and contracts. Its view model shows and hides it by animating the backdrop and the popup.
    /// </summary>
    public partial class MainCardOtherOverlayView : ContentView
    {
        public MainCardOtherOverlayView()
        {
            InitializeComponent();
        }

        public VisualElement GetOverlay() => overlay;

        public VisualElement GetPopup() => popup;
    }
}
