/*
 * Builds a button on ClickableContainer. FillColor is mirrored into the background, and the first
 * change to Text or TextColor creates a centered label child, which later changes keep updated.
 * The border, radius and shadow settings are only stored here.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A filled, optionally bordered button: shows Text, or the views inside it, and runs Command when tapped.
    /// </summary>
    public class CalvetroButton : ClickableContainer
    {
        /// <summary>
        /// Text and TextColor share ApplyText, so a change to either one refreshes the label with
        /// both current values.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CalvetroButton), null, propertyChanged: (b, o, n) => ((CalvetroButton)b).ApplyText());

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CalvetroButton), Color.Default, propertyChanged: (b, o, n) => ((CalvetroButton)b).ApplyText());

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// The handler copies each new fill into BackgroundColor. It runs only when the value
        /// changes, so while FillColor stays at Color.Default the background keeps its own value. A
        /// later direct BackgroundColor assignment lasts until FillColor changes again.
        /// </summary>
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(CalvetroButton), Color.Default, propertyChanged: (b, o, n) => ((CalvetroButton)b).BackgroundColor = (Color)n);

        public Color FillColor
        {
            get => (Color)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }

        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(CalvetroButton), false);

        public bool HasBorder
        {
            get => (bool)GetValue(HasBorderProperty);
            set => SetValue(HasBorderProperty, value);
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CalvetroButton), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(CalvetroButton), 0d);

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(CalvetroButton), 0d);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(CalvetroButton), false);

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        /// <summary>
        /// Created lazily by ApplyText and never removed, so a button that shows only its child
        /// views gets no label.
        /// </summary>
        private Label _label;

        private void ApplyText()
        {
            if (_label == null)
            {
                // InputTransparent lets a tap on the text pass through to the container instead of
                // stopping at the label.
                _label = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, InputTransparent = true };
                // A dynamic resource, so the label takes the ButtonText style and follows later
                // changes to that resource key.
                _label.SetDynamicResource(StyleProperty, "ButtonText");
                Children.Add(_label);
            }

            _label.Text = Text;
            // Only a chosen color is applied, and a locally set value overrides the style's color.
            // For example, setting TextColor to red and then back to Color.Default leaves the
            // label red.
            if (TextColor != Color.Default)
            {
                _label.TextColor = TextColor;
            }
        }

    }
}
