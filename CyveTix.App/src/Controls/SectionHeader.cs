/*
 * Wraps one label as a section caption; the property's change callback mirrors Caption into the
 * label's text.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// The caption above a section of a list or form.
    /// </summary>
    public class SectionHeader : ContentView
    {
        public static readonly BindableProperty CaptionProperty = BindableProperty.Create(nameof(Caption), typeof(string), typeof(SectionHeader), null, propertyChanged: (b, o, n) => ((SectionHeader)b)._label.Text = (string)n);

        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        private readonly Label _label = new Label();

        public SectionHeader()
        {
            // Uses a dynamic resource rather than a fixed style, so the label restyles when the
            // PageSectionHeader resource is replaced.
            _label.SetDynamicResource(StyleProperty, "PageSectionHeader");
            Content = _label;
        }

    }
}
