/*
 * Draws the ring as one open arc Path that starts at the top and runs clockwise. Every bindable
 * property change calls Draw, which rebuilds the geometry, the stroke and the requested size, so
 * the control always matches its latest values. Taps pass through to whatever lies beneath it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace TorveDor.Request.HourEntry.Controls
{
    /// <summary>
    /// A ring of the given size whose arc shows how much of the capacity is used: Percentage 100
    /// draws the full ring.
    /// </summary>
    public class CapacityCircle : ContentView
    {
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(CapacityCircle), 64.0, propertyChanged: Redraw);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(CapacityCircle), 3.0, propertyChanged: Redraw);
        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(nameof(Percentage), typeof(double), typeof(CapacityCircle), 0.0, propertyChanged: Redraw);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CapacityCircle), Color.FromHex("#1E88E5"), propertyChanged: Redraw);

        private readonly Path _arc = new Path();

        public CapacityCircle()
        {
            InputTransparent = true;
            Content = _arc;
            Draw();
        }

        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public double Percentage { get => (double)GetValue(PercentageProperty); set => SetValue(PercentageProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        private static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((CapacityCircle)bindable).Draw();
        }

        private void Draw()
        {
            WidthRequest = HeightRequest = Size;
            // The stroke is centered on the radius, so half the border width is taken off each
            // side: Size 64 with BorderWidth 3 gives radius 30.5 around center 32.
            var radius = Math.Max(0, (Size - BorderWidth) / 2);
            var center = Size / 2;
            // Percentage is clamped to 0–100, so 150 draws the full ring and -10 draws the empty
            // one.
            var fraction = Math.Max(0, Math.Min(100, Percentage)) / 100;
            // The tiny offset keeps the end point apart from the start at 100%, because an arc
            // between equal points draws nothing. At 25% the arc ends near (62.5, 32).
            var angle = fraction * 2 * Math.PI - 1e-4;
            var start = new Point(center, center - radius);
            var end = new Point(center + radius * Math.Sin(angle), center - radius * Math.Cos(angle));

            var figure = new PathFigure { StartPoint = start, IsClosed = false };
            // Past half the ring the large arc must be chosen, because two points alone leave the
            // arc ambiguous.
            figure.Segments.Add(new ArcSegment { Point = end, Size = new Xamarin.Forms.Size(radius, radius), SweepDirection = SweepDirection.Clockwise, IsLargeArc = fraction > 0.5 });
            _arc.Data = new PathGeometry { Figures = { figure } };
            _arc.Stroke = new SolidColorBrush(Color);
            _arc.StrokeThickness = BorderWidth;
        }
    }
}
