using SignaturePad.Forms;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorveDor.Survey.Views
{
    [XamlFilePath("Views\\SignCardView.xaml")]
    public partial class SignCardView : ContentView
    {
        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private SignaturePadView signatureControl;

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

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            Extensions.LoadFromXaml(this, typeof(SignCardView));
            signatureControl = this.FindByName<SignaturePadView>("signatureControl");
        }
    }
}
