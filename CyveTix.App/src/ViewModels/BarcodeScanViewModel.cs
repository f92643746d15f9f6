using System;
using CyveTix.App.ViewModels.BaseClasses;
using ZXing;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// The barcode scan popup of apps with a scanner: the first code read goes to Callback and
    /// closes the popup.
    /// </summary>
    public class BarcodeScanViewModel : BasePopupViewModel, IBarcodeScanViewModel
    {
        public BarcodeScanViewModel()
        {
            AnalyticsScreenName = "BarcodeScan";
        }

        public Action<Result> Callback { get; set; }

        /// <summary>
        /// Set while a read code is being handled; the view passes on codes only while it is off.
        /// </summary>
        public bool IsAnalyzing { get; set; }

        public bool IsScanning { get; set; } = true;

        public bool IsTorchOn { get; set; }

        public string ScanText { get; set; } = Helpers.Translator.TranslateToDo("Point the camera at a barcode");

        public async void HandleOnScanResults(Result result)
        {
            IsAnalyzing = true;
            IsScanning = false;
            Callback?.Invoke(result);
            await Close(true);
        }
    }
}
