/*
 * Gives the named signature control to a SignFullScreenViewModel binding context. This must happen
 * before its OnInitialized for earlier strokes to be restored.
 */
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    public partial class SignFullScreenView : ContentView
    {
        public SignFullScreenView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ViewModels.SignFullScreenViewModel viewModel)
            {
                viewModel.SignatureView = signatureControl;
            }
        }
    }
}
