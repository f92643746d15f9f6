using CyveTix.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomScanView : ContentView
    {
        public CustomScanView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The XAML wires the scanner's OnScanResult to this method by name; renaming it stops scan
        /// delivery.
        /// </summary>
        public void OnScanResults(Result result)
        {
            // Results are dropped when BindingContext is not an ICustomScanViewModel.
            if (BindingContext is ICustomScanViewModel viewModel && !viewModel.IsAnalyzing)
            {
                viewModel.HandleOnScanResults(result);
            }
        }
    }
}
