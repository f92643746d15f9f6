using SignaturePad.Forms;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlFilePath("Views\\SignFullScreenView.xaml")]
    public partial class SignFullScreenView : ContentView
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private SignaturePadView signatureControl;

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

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            Extensions.LoadFromXaml(this, typeof(SignFullScreenView));
            signatureControl = this.FindByName<SignaturePadView>("signatureControl");
        }
    }
}
