// Stand-in for SignaturePad.Forms (SignaturePadView, SignatureImageFormat): a pad that records the
// strokes drawn on it (the device draws them) and renders them to an image with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Keeps a list of strokes, each a non-empty array of points. Strokes arrive one at a time
    /// through AddStroke or all at once through the Strokes setter. The pad's colours, captions,
    /// fonts and commands are bindable properties. AddStroke and Clear change the list first, then
    /// run StrokeCompletedCommand or ClearedCommand if it can execute. GetImageStreamAsync draws
    /// every stroke with SkiaSharp onto a surface sized either to the strokes' bounds or to the
    /// view. It returns the encoded PNG or JPEG in a memory stream.
    /// </summary>
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty SignatureLineWidthProperty =
            BindableProperty.Create(nameof(SignatureLineWidth), typeof(double), typeof(SignaturePadView), 1.0);

        public static readonly BindableProperty CaptionTextProperty =
            BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView));

        public static readonly BindableProperty CaptionTextColorProperty =
            BindableProperty.Create(nameof(CaptionTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty CaptionFontSizeProperty =
            BindableProperty.Create(nameof(CaptionFontSize), typeof(double), typeof(SignaturePadView), 12.0);

        public static readonly BindableProperty ClearTextProperty =
            BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView));

        public static readonly BindableProperty ClearTextColorProperty =
            BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty ClearFontSizeProperty =
            BindableProperty.Create(nameof(ClearFontSize), typeof(double), typeof(SignaturePadView), 12.0);

        public static readonly BindableProperty PromptTextColorProperty =
            BindableProperty.Create(nameof(PromptTextColor), typeof(Color), typeof(SignaturePadView), Color.Default);

        public static readonly BindableProperty ClearedCommandProperty =
            BindableProperty.Create(nameof(ClearedCommand), typeof(ICommand), typeof(SignaturePadView));

        public static readonly BindableProperty StrokeCompletedCommandProperty =
            BindableProperty.Create(nameof(StrokeCompletedCommand), typeof(ICommand), typeof(SignaturePadView));

        readonly List<Point[]> _strokes = new List<Point[]>();

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public double SignatureLineWidth { get => (double)GetValue(SignatureLineWidthProperty); set => SetValue(SignatureLineWidthProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public Color CaptionTextColor { get => (Color)GetValue(CaptionTextColorProperty); set => SetValue(CaptionTextColorProperty, value); }
        public double CaptionFontSize { get => (double)GetValue(CaptionFontSizeProperty); set => SetValue(CaptionFontSizeProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }
        public Color ClearTextColor { get => (Color)GetValue(ClearTextColorProperty); set => SetValue(ClearTextColorProperty, value); }
        public double ClearFontSize { get => (double)GetValue(ClearFontSizeProperty); set => SetValue(ClearFontSizeProperty, value); }
        public Color PromptTextColor { get => (Color)GetValue(PromptTextColorProperty); set => SetValue(PromptTextColorProperty, value); }
        public ICommand ClearedCommand { get => (ICommand)GetValue(ClearedCommandProperty); set => SetValue(ClearedCommandProperty, value); }
        public ICommand StrokeCompletedCommand { get => (ICommand)GetValue(StrokeCompletedCommandProperty); set => SetValue(StrokeCompletedCommandProperty, value); }

        /// <summary>The strokes drawn, each the points of one line in view units.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => _strokes.Select(stroke => (IEnumerable<Point>)stroke.ToArray()).ToList();
            set
            {
                _strokes.Clear();
                if (value != null)
                {
                    _strokes.AddRange(value.Select(stroke => stroke.ToArray()).Where(stroke => stroke.Length > 0));
                }
            }
        }

        /// <summary>One stroke has been drawn on the pad (the device sends it).</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0)
            {
                return;
            }
            _strokes.Add(stroke);
            if (StrokeCompletedCommand?.CanExecute(null) == true)
            {
                StrokeCompletedCommand.Execute(null);
            }
        }

        /// <summary>The pad's clear button: removes every stroke.</summary>
        public void Clear()
        {
            _strokes.Clear();
            if (ClearedCommand?.CanExecute(null) == true)
            {
                ClearedCommand.Execute(null);
            }
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true)
        {
            return GetImageStreamAsync(format, StrokeColor, BackgroundColor, shouldCrop);
        }

        /// <summary>
        /// Renders the strokes in strokeColor on fillColor. Cropped, the image is the strokes' bounds;
        /// else the pad's size. An empty pad gives a blank image.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, Color strokeColor, Color fillColor, bool shouldCrop = true)
        {
            var strokeWidth = Math.Max(1f, StrokeWidth);
            var points = _strokes.SelectMany(stroke => stroke).ToList();
            SKRect bounds;
            if (shouldCrop && points.Count > 0)
            {
                var pad = strokeWidth / 2;
                bounds = new SKRect((float)points.Min(p => p.X) - pad, (float)points.Min(p => p.Y) - pad,
                                    (float)points.Max(p => p.X) + pad, (float)points.Max(p => p.Y) + pad);
            }
            else
            {
                bounds = new SKRect(0, 0, (float)Math.Max(1, Width), (float)Math.Max(1, Height));
            }

            var info = new SKImageInfo(Math.Max(1, (int)Math.Ceiling(bounds.Width)), Math.Max(1, (int)Math.Ceiling(bounds.Height)));
            using (var surface = SKSurface.Create(info))
            using (var paint = new SKPaint
            {
                Color = ToSKColor(strokeColor, SKColors.Black),
                StrokeWidth = strokeWidth,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            })
            {
                var canvas = surface.Canvas;
                canvas.Clear(ToSKColor(fillColor, SKColors.Transparent));
                canvas.Translate(-bounds.Left, -bounds.Top);
                foreach (var stroke in _strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        foreach (var point in stroke.Skip(1))
                        {
                            path.LineTo((float)point.X, (float)point.Y);
                        }
                        if (stroke.Length == 1)
                        {
                            path.LineTo((float)stroke[0].X, (float)stroke[0].Y);
                        }
                        canvas.DrawPath(path, paint);
                    }
                }
                canvas.Flush();

                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }

        static SKColor ToSKColor(Color color, SKColor whenDefault)
        {
            if (color.IsDefault)
            {
                return whenDefault;
            }
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
