/*
 * The same as a barcode scan view model, but it can also close its popup.
 */
using ZXing;

namespace CyveTix.App.ViewModels
{
    public interface ICustomScanViewModel
    {
        void HandleOnScanResults(Result result);

        bool IsAnalyzing { get; set; }

        void ClosePopup();
    }
}
