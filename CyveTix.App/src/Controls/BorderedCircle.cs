/*
 * Carries the look of a grid drawn as a circle as bindable properties: the fill color, whether a
 * border is shown, and the border's width and color. Nothing here draws or sizes the circle.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A filled circle, optionally with a border, behind the views inside it.
    /// </summary>
    public class BorderedCircle : Grid
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(BorderedCircle), Color.Default);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        /// <summary>
        /// HasBorder, BorderWidth and BorderColor are set independently. Turning on HasBorder does
        /// not give the border a width here; BorderWidth starts at 0.
        /// </summary>
        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(BorderedCircle), false);

        public bool HasBorder
        {
            get => (bool)GetValue(HasBorderProperty);
            set => SetValue(HasBorderProperty, value);
        }

        /// <summary>
        /// The 0d literal keeps the default a double, matching the declared type as
        /// BindableProperty.Create requires.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(BorderedCircle), 0d);

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(BorderedCircle), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

    }
}
