/*
 * A Slider that turns value changes into commands: each ValueChanged event passes the new value to
 * the bound ProgressChanged command. Done is a second bindable command slot.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    /// <summary>
    /// A slider that also reports its value while it is dragged (ProgressChanged) and when it is let go (Done).
    /// </summary>
    public class ExtendedSlider : Slider
    {
        public static readonly BindableProperty DoneProperty = BindableProperty.Create(nameof(Done), typeof(ICommand), typeof(ExtendedSlider), null);

        public ICommand Done
        {
            get => (ICommand)GetValue(DoneProperty);
            set => SetValue(DoneProperty, value);
        }

        public static readonly BindableProperty ProgressChangedProperty = BindableProperty.Create(nameof(ProgressChanged), typeof(ICommand), typeof(ExtendedSlider), null);

        public ICommand ProgressChanged
        {
            get => (ICommand)GetValue(ProgressChangedProperty);
            set => SetValue(ProgressChangedProperty, value);
        }

        public ExtendedSlider()
        {
            ValueChanged += (sender, e) =>
            {
                // Nothing runs when no command is bound or when CanExecute rejects the value. The
                // new value, not the old one, is the parameter for both calls, and it is sent on
                // every change while the thumb is dragged.
                if (ProgressChanged != null && ProgressChanged.CanExecute(e.NewValue))
                {
                    ProgressChanged.Execute(e.NewValue);
                }
            };
        }

    }
}
