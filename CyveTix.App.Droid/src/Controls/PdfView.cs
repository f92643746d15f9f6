/*
 * Declares the bindable settings of a PDF viewer: the document bytes, a zoom range and the gap
 * between pages. The class only stores these values; nothing here reads them or draws anything.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows a PDF document given as bytes; the platform renderer puts the native viewer in its
    /// Content.
    /// </summary>
    public class PdfView : ContentView
    {
        public static readonly BindableProperty DataProperty =
            BindableProperty.Create(nameof(Data), typeof(byte[]), typeof(PdfView));

        /// <summary>
        /// Defaults are double literals such as 1.0, because BindableProperty.Create throws when a
        /// default value's type differs from the declared type.
        /// </summary>
        public static readonly BindableProperty MinimumZoomProperty =
            BindableProperty.Create(nameof(MinimumZoom), typeof(double), typeof(PdfView), 1.0);

        /// <summary>
        /// Nothing here checks that MinimumZoom stays at or below MaximumZoom, so callers keep that
        /// order themselves, as the defaults of 1.0 and 3.0 do.
        /// </summary>
        public static readonly BindableProperty MaximumZoomProperty =
            BindableProperty.Create(nameof(MaximumZoom), typeof(double), typeof(PdfView), 3.0);

        public static readonly BindableProperty PageSpacingProperty =
            BindableProperty.Create(nameof(PageSpacing), typeof(double), typeof(PdfView), 0.0);

        public byte[] Data
        {
            get => (byte[])GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public double MinimumZoom
        {
            get => (double)GetValue(MinimumZoomProperty);
            set => SetValue(MinimumZoomProperty, value);
        }

        public double MaximumZoom
        {
            get => (double)GetValue(MaximumZoomProperty);
            set => SetValue(MaximumZoomProperty, value);
        }

        public double PageSpacing
        {
            get => (double)GetValue(PageSpacingProperty);
            set => SetValue(PageSpacingProperty, value);
        }
    }
}
