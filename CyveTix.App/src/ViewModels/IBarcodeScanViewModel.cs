/*
 * Receives ZXing scan results, with a flag that turns analysis on or off.
 */
using ZXing;

namespace CyveTix.App.ViewModels
{
	public interface IBarcodeScanViewModel
	{
		void HandleOnScanResults(Result result);

		bool IsAnalyzing { get; set; }
	}
}
