// Stand-in for ZXing.Net.Mobile(.Forms): ZXingScannerView, ZXingDefaultOverlay and
// ZXing.Mobile.MobileBarcodeScanningOptions. The camera is the device's: it hands frames to the
// scanner, which decodes them with ZXing.Net.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>The formats to look for; empty looks for all.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();

        public bool? TryHarder { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView), new MobileBarcodeScanningOptions());

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        /// <summary>A barcode was found in a frame.</summary>
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options
        {
            get => (MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        /// <summary>The camera is on.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>Frames are decoded.</summary>
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        /// <summary>
        /// A camera frame (the device sends it) as RGBA pixels, four bytes each, row by row. While the
        /// camera is on and frames are analysed, a barcode found in it is reported by OnScanResult.
        /// Returns what was found, or null.
        /// </summary>
        public Result AnalyzeFrame(byte[] rgba, int width, int height)
        {
            if (!IsScanning || !IsAnalyzing)
            {
                return null;
            }

            var options = Options ?? new MobileBarcodeScanningOptions();
            var reader = new BarcodeReaderGeneric();
            if (options.PossibleFormats?.Count > 0)
            {
                reader.Options.PossibleFormats = options.PossibleFormats;
            }
            reader.Options.TryHarder = options.TryHarder ?? false;

            var result = reader.Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
            if (result != null)
            {
                OnScanResult?.Invoke(result);
            }
            return result;
        }
    }

    /// <summary>The text shown over the camera's picture.</summary>
    public class ZXingDefaultOverlay : Grid
    {
        public static readonly BindableProperty BottomTextProperty =
            BindableProperty.Create(nameof(BottomText), typeof(string), typeof(ZXingDefaultOverlay));

        public ZXingDefaultOverlay()
        {
            var bottom = new Label { VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };
            bottom.SetBinding(Label.TextProperty, new Binding(nameof(BottomText), source: this));
            Children.Add(bottom);
        }

        public string BottomText
        {
            get => (string)GetValue(BottomTextProperty);
            set => SetValue(BottomTextProperty, value);
        }
    }
}
