/*
 * Code-behind for a XAML view that hands its signature control to a SignCardViewModel whenever one
 * becomes the binding context.
 */
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using SignaturePad.Forms;
using Calvetro.FieldService.ViewModels;

namespace Calvetro.FieldService.Views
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
            var vm = BindingContext as SignCardViewModel;
            // Any other context, or null, is ignored, leaving an earlier view model's
            // SignatureView unchanged.
            if (vm != null)
            {
                vm.SignatureView = signatureControl;
            }
        }
    }
}
