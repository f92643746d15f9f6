using System;
using CyveTix.App.ViewModels.BaseClasses;
using ZXing;

namespace CyveTix.App.ViewModels
{
    /// <summary>
    /// The QR scan popup: the camera runs until a code is read, which goes to Callback once.
    /// </summary>
    public class CustomScanViewModel : BasePopupViewModel, ICustomScanViewModel
    {
        public CustomScanViewModel()
        {
            AnalyticsScreenName = "CustomScan";
        }

        public Action<Result> Callback { get; set; }

        /// <summary>
        /// Set while a read code is being handled; the view passes on codes only while it is off.
        /// </summary>
        public bool IsAnalyzing { get; set; }

        public bool IsScanning { get; set; } = true;

        public bool IsTorchOn { get; set; }

        public void HandleOnScanResults(Result result)
        {
            IsAnalyzing = true;
            Callback?.Invoke(result);
        }

        public async void ClosePopup()
        {
            IsScanning = false;
            await Close(true);
        }
    }
}
