/*
 * Holds an SVG icon's source streams, color options and square size as bindable properties. Only
 * Size acts here, by copying itself into the width and height requests; nothing here reads or
 * draws the streams.
 */
using System.IO;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// Shows an embedded SVG icon at a square size, tinted with Color unless UseOriginalColor is set.
    /// </summary>
    public class CalvetroSvgIcon : ContentView
    {
        /// <summary>
        /// IconStream and Stream are two separate properties, and this class does not link them.
        /// </summary>
        public static readonly BindableProperty IconStreamProperty = BindableProperty.Create(nameof(IconStream), typeof(Stream), typeof(CalvetroSvgIcon), null);

        public Stream IconStream
        {
            get => (Stream)GetValue(IconStreamProperty);
            set => SetValue(IconStreamProperty, value);
        }

        public static readonly BindableProperty StreamProperty = BindableProperty.Create(nameof(Stream), typeof(Stream), typeof(CalvetroSvgIcon), null);

        public Stream Stream
        {
            get => (Stream)GetValue(StreamProperty);
            set => SetValue(StreamProperty, value);
        }

        /// <summary>
        /// The default of -1 equals the request value Xamarin.Forms treats as unset. Because
        /// propertyChanged does not fire for a default, an icon without a Size keeps its natural
        /// size.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(CalvetroSvgIcon), -1d, propertyChanged: (b, o, n) => ((CalvetroSvgIcon)b).ApplySize());

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CalvetroSvgIcon), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public static readonly BindableProperty UseOriginalColorProperty = BindableProperty.Create(nameof(UseOriginalColor), typeof(bool), typeof(CalvetroSvgIcon), false);

        public bool UseOriginalColor
        {
            get => (bool)GetValue(UseOriginalColorProperty);
            set => SetValue(UseOriginalColorProperty, value);
        }

        private void ApplySize()
        {
            // For example, Size 24 requests 24 by 24, and setting Size back to -1 clears both
            // requests.
            WidthRequest = HeightRequest = Size;
        }

    }
}
