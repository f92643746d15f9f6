/*
 * A Grid that holds the look of a framed box as bindable values: fill, an optional border with
 * width and color, corner radius, and an optional shadow. A platform renderer draws these. The
 * class also adds a Content property, so code can use it like a single-child container.
 */
using System.Linq;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A rounded, optionally bordered and shadowed background for the views inside it.
    /// </summary>
    public class StylableBorder : Grid
    {
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(StylableBorder), Color.Default);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(StylableBorder), false);

        public bool HasBorder
        {
            get => (bool)GetValue(HasBorderProperty);
            set => SetValue(HasBorderProperty, value);
        }

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(StylableBorder), 0d);

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(StylableBorder), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        /// <summary>
        /// Starts at 0, which gives square corners. It is a double, unlike the Xamarin.Forms
        /// CornerRadius struct.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(StylableBorder), 0d);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(StylableBorder), false);

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

    
        /// <summary>
        /// The single view inside the border, for code that builds it with one child.
        /// </summary>
        public View Content
        {
            // Returns the first child, or null when the grid is empty; when several children were
            // added through Children, only the first is returned.
            get => Children.FirstOrDefault();
            set
            {
                // Setting Content replaces every child, not just the first, so views added through
                // Children are removed too; null leaves the grid empty.
                Children.Clear();
                if (value != null)
                {
                    Children.Add(value);
                }
            }
        }
    }
}
