/*
 * Code-behind for a barcode scanning view that passes ZXing scan results to its bound view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using CyveTix.App.ViewModels;

namespace CyveTix.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScanView
    {
        public BarcodeScanView()
        {
            this.InitializeComponent();
        }
        public void OnScanResults(Result result)
        {
            var viewModel = BindingContext as IBarcodeScanViewModel;
            // Scans are dropped while the view model reports IsAnalyzing, or when no
            // IBarcodeScanViewModel is bound.
            if (viewModel != null && !viewModel.IsAnalyzing)
            {
                viewModel.HandleOnScanResults(result);
            }
        }
    }
}
