/*
 * A centered placeholder view: a single label inside a centered StackLayout shows Caption, and
 * ResultTypeIcon holds an icon kind that defaults to NoData.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// The icon and caption shown instead of an empty list.
    /// </summary>
    public class NoDataFound : ContentView
    {
        /// <summary>
        /// The change callback copies each new caption into the label; it relies on _label being
        /// created by its field initializer, which runs before any property can be set.
        /// </summary>
        public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(NoDataFound), null, propertyChanged: (b, o, n) => ((NoDataFound)b)._label.Text = (string)n);

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public static readonly BindableProperty ResultTypeIconProperty = BindableProperty.Create(nameof(ResultTypeIcon), typeof(NoDataType), typeof(NoDataFound), NoDataType.NoData);

        public NoDataType ResultTypeIcon
        {
            get => (NoDataType)GetValue(ResultTypeIconProperty);
            set => SetValue(ResultTypeIconProperty, value);
        }

        /// <summary>
        /// Centered text keeps wrapped captions aligned within the centered stack.
        /// </summary>
        private readonly Label _label = new Label { HorizontalTextAlignment = TextAlignment.Center };

        public NoDataFound()
        {
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = { _label }
            };
        }

    }
}
