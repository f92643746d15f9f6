/*
 * Holds the state bound by an icon-and-label button view: the icon stream, an optional label, a
 * border, a counter badge, the alignment and the colours. Enabling and disabling work through the
 * Command getter, which returns null while the button is disabled so the bound view has nothing to
 * run. SetEnabled raises a change for Command so that the view reads the getter again. RotateIcon
 * walks the view tree under the control's content view and animates every SVG icon it finds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A title bar or action button: an icon with an optional label that runs Command. It can be
    /// hidden, disabled, marked with a counter, or its icon turned.
    /// </summary>
    public class IconLabelButtonViewModel : BaseUserControl<IconLabelButtonView>
    {
        /// <summary>
        /// When set, the label stays hidden even if text is given.
        /// </summary>
        private readonly bool _onlyIcon;
        private ICommand _command;
        private bool _isEnabled = true;

        public IconLabelButtonViewModel(Stream stream, string text = null, bool border = false, bool onlyIcon = false,
            bool hasNotification = false, bool translucent = false, bool hasProgressIndicator = false,
            bool isCentered = true, bool isPrimary = false)
        {
            // isPrimary recolours the text only when the application resources hold an AccentColor
            // entry of type Color; otherwise TextColor stays Color.Default.
            ContentAlignment = isCentered ? LayoutOptions.Center : LayoutOptions.Start;
            if (isPrimary && Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue("AccentColor", out var accent) && accent is Color accentColor)
            {
                TextColor = accentColor;
            }
            Icon = stream;
            Label = text;
            HasBorder = border;
            _onlyIcon = onlyIcon;
            HasNotification = hasNotification;
            // A translucent button starts at half opacity, the same value SetEnabled(false) uses.
            Opacity = translucent ? 0.5 : 1;
            HasProgressIndicator = hasProgressIndicator;
        }

        public Stream Icon { get; set; }

        public string Label { get; set; }

        public object Parameter { get; set; }

        public ICommand Command
        {
            // Returns null while disabled instead of a command that refuses to run; the stored
            // command comes back as soon as the button is enabled again.
            get => _isEnabled ? _command : null;
            set
            {
                _command = value;
                OnPropertyChanged();
            }
        }

        public bool HasBorder { get; }

        /// <summary>
        /// Where the icon and label sit in the button: centred, or from the start.
        /// </summary>
        public LayoutOptions ContentAlignment { get; set; } = LayoutOptions.Center;

        public bool HasNotification { get; set; }

        public bool HasProgressIndicator { get; }

        public bool IsDoingAction { get; set; }

        public bool ControlVisible { get; set; } = true;

        public bool IconVisible => Icon != null;

        public bool IsLabelVisible => !_onlyIcon && !string.IsNullOrEmpty(Label);

        public double ControlWidth { get; set; } = -1;

        public double ControlHeight { get; set; } = 48;

        public double FontSize { get; set; } = 14;

        public double Opacity { get; set; } = 1;

        public Color TextColor { get; set; } = Color.Default;

        public int Counter { get; private set; }

        public void SetVisible(bool visible)
        {
            ControlVisible = visible;
        }

        /// <summary>
        /// A disabled button is dimmed and runs nothing.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            // Raising a change for Command makes the view read the getter again, which now yields
            // either null or the stored command.
            _isEnabled = enabled;
            Opacity = enabled ? 1 : 0.5;
            OnPropertyChanged(nameof(Command));
        }

        /// <summary>
        /// Shows the count after the label, e.g. the number of attachments.
        /// </summary>
        public void SetCounter(int counter)
        {
            Counter = counter;
            // The badge shows only for a positive count; a count of zero or below hides it.
            HasNotification = counter > 0;
        }

        public void RotateIcon(double rotation, uint length = 250)
        {
            // Each icon animates on its own over length milliseconds. RotateTo turns to an
            // absolute angle in degrees, so calling this twice with 180 leaves the icon at 180
            // rather than turning it back.
            foreach (var icon in Icons(_baseContentView))
            {
                icon.RotateTo(rotation, length);
            }
        }

        /// <summary>
        /// Depth-first search for icons. A content view is followed into its single child and a
        /// layout into each child in order. Any other element, including null content, ends the
        /// branch with no icons.
        /// </summary>
        private static IEnumerable<CalvetroSvgIcon> Icons(Element element)
        {
            switch (element)
            {
                case CalvetroSvgIcon icon:
                    return new[] { icon };
                case ContentView contentView:
                    return Icons(contentView.Content);
                case Layout<View> layout:
                    return layout.Children.SelectMany(Icons);
                default:
                    return Enumerable.Empty<CalvetroSvgIcon>();
            }
        }
    }
}
