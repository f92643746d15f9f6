/*
 * Turns a Grid into a tap target. One tap gesture recognizer, added in the constructor, runs the
 * bound Command with CommandParameter. HighlightEffect holds a touch-effect choice that defaults
 * to Ripple.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A container that runs Command with CommandParameter when it is tapped.
    /// </summary>
    public class ClickableContainer : Grid
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ClickableContainer), null);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ClickableContainer), null);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public static readonly BindableProperty HighlightEffectProperty = BindableProperty.Create(nameof(HighlightEffect), typeof(AvailableTouchEffect), typeof(ClickableContainer), AvailableTouchEffect.Ripple);

        public AvailableTouchEffect HighlightEffect
        {
            get => (AvailableTouchEffect)GetValue(HighlightEffectProperty);
            set => SetValue(HighlightEffectProperty, value);
        }

        public enum AvailableTouchEffect
        {
            None,
            Ripple,
            Shrink,
            Highlight,
            Circle,
            CircularForeground,
            OpacityEffect
        }

        public ClickableContainer()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                // The tap is ignored while the container is disabled, when no command is bound, or
                // when the command refuses this parameter; the same CommandParameter goes to both
                // CanExecute and Execute.
                if (IsEnabled && Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                }
            };
            // Added in the constructor so every instance, including ones built from XAML, responds
            // to taps without further setup.
            GestureRecognizers.Add(tap);
        }

    }
}
