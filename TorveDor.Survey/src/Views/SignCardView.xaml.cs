/*
 * Hands the named signature control to a SignCardViewModel whenever one becomes the binding
 * context, so it can read the pad. Any other context is ignored.
 */
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    public partial class SignCardView : ContentView
    {
        public SignCardView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is ViewModels.SignCardViewModel viewModel)
            {
                viewModel.SignatureView = signatureControl;
            }
        }
    }
}
