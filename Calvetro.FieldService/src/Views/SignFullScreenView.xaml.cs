/*
 * Code-behind for a XAML view that gives its signature control to a SignFullScreenViewModel each
 * time one is set as binding context.
 */
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using SignaturePad.Forms;
using Calvetro.FieldService.ViewModels;

namespace Calvetro.FieldService.Views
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
            var vm = BindingContext as SignFullScreenViewModel;
            if (vm != null)
            {
                // The view model then holds a direct reference to the control instead of reaching
                // it through bindings.
                vm.SignatureView = signatureControl;
            }
        }
    }
}
