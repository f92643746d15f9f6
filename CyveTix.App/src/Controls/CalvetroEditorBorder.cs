/*
 * Lays out a field header above the content that XAML adds. The constructor puts the title label
 * first, so children added later stack below it, 4 units apart.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// The frame around a multi-line field: its title, marked when the field is mandatory, above the editor inside it.
    /// </summary>
    public class CalvetroEditorBorder : StackLayout
    {
        /// <summary>
        /// The handler writes straight into _title, which already exists because field initializers
        /// run before any property can change.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CalvetroEditorBorder), null, propertyChanged: (b, o, n) => ((CalvetroEditorBorder)b)._title.Text = (string)n);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// IsMandatory is only stored; nothing in this class reads it.
        /// </summary>
        public static readonly BindableProperty IsMandatoryProperty = BindableProperty.Create(nameof(IsMandatory), typeof(bool), typeof(CalvetroEditorBorder), false);

        public bool IsMandatory
        {
            get => (bool)GetValue(IsMandatoryProperty);
            set => SetValue(IsMandatoryProperty, value);
        }

        private readonly Label _title = new Label();

        public CalvetroEditorBorder()
        {
            Spacing = 4;
            _title.SetDynamicResource(StyleProperty, "FieldHeader");
            Children.Add(_title);
        }

    }
}
