/*
 * A Grid that only stores the fill color, corner radius and shadow color as bindable values. A
 * platform renderer reads them to draw the block, while the Grid lays out the children as usual.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A filled, rounded block that casts a shadow; the platform renderer draws it.
    /// </summary>
    public class ShadowBlock : Grid
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(ShadowBlock), Color.Default);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        /// <summary>
        /// The default of 0 means square corners. The radius is a plain double, not the
        /// Xamarin.Forms CornerRadius struct.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(ShadowBlock), 0d);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Color.Default leaves the shadow color unset until a caller chooses one.
        /// </summary>
        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(ShadowBlock), Color.Default);

        public Color ShadowColor
        {
            get => (Color)GetValue(ShadowColorProperty);
            set => SetValue(ShadowColorProperty, value);
        }

    }
}
