/*
 * Extends Entry with five on/off options, all stored as bindable properties so that XAML and
 * bindings can set them.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// An entry without the platform underline; the renderer applies the options below.
    /// </summary>
    public class BorderlessEntry : Entry
    {
        /// <summary>
        /// Every option defaults to false, so an entry that sets none of them differs from a plain
        /// Entry only by its type. Nothing in this class reads any of the options.
        /// </summary>
        public static readonly BindableProperty NoCapsProperty = BindableProperty.Create(nameof(NoCaps), typeof(bool), typeof(BorderlessEntry), false);

        public bool NoCaps
        {
            get => (bool)GetValue(NoCapsProperty);
            set => SetValue(NoCapsProperty, value);
        }

        public static readonly BindableProperty SelectAllOnFocusProperty = BindableProperty.Create(nameof(SelectAllOnFocus), typeof(bool), typeof(BorderlessEntry), false);

        public bool SelectAllOnFocus
        {
            get => (bool)GetValue(SelectAllOnFocusProperty);
            set => SetValue(SelectAllOnFocusProperty, value);
        }

        public static readonly BindableProperty FocusLineProperty = BindableProperty.Create(nameof(FocusLine), typeof(bool), typeof(BorderlessEntry), false);

        public bool FocusLine
        {
            get => (bool)GetValue(FocusLineProperty);
            set => SetValue(FocusLineProperty, value);
        }

        /// <summary>
        /// TextNotEditable is a property of its own; this class does not tie it to any read-only
        /// setting of Entry.
        /// </summary>
        public static readonly BindableProperty TextNotEditableProperty = BindableProperty.Create(nameof(TextNotEditable), typeof(bool), typeof(BorderlessEntry), false);

        public bool TextNotEditable
        {
            get => (bool)GetValue(TextNotEditableProperty);
            set => SetValue(TextNotEditableProperty, value);
        }

        /// <summary>
        /// This class never sets IsFocusing itself; any change to it comes from bindings or other
        /// code.
        /// </summary>
        public static readonly BindableProperty IsFocusingProperty = BindableProperty.Create(nameof(IsFocusing), typeof(bool), typeof(BorderlessEntry), false);

        public bool IsFocusing
        {
            get => (bool)GetValue(IsFocusingProperty);
            set => SetValue(IsFocusingProperty, value);
        }

    }
}
