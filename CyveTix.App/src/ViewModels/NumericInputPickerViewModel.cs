/*
 * A popup view model that collects a number from an on-screen keypad or from physical key presses
 * and reports it through Submitted. The constructor routes each keypad callback to a private
 * handler that forwards it to NumberButton, which builds the value. Appearing subscribes once to
 * "KeyPressed" messages. Closing unsubscribes, submits the current value if no submit happened
 * yet, and then raises Closed.
 */
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.ViewModels.BaseClasses;
using System;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
    public class NumericInputPickerViewModel : BasePopupViewModel, INumericInputPickerViewModel
    {
        public KeyPadViewModel KeyPad { get; }
        public DecimalButtonsViewModel NumberButton { get; }
        public Action<double> Submitted;
        public Action Closed;
        /// <summary>
        /// Guards against subscribing to "KeyPressed" twice when the view appears more than once;
        /// it is cleared when the popup closes.
        /// </summary>
        private bool _isListeningToKeyboard;
        /// <summary>
        /// Reset on each appearance so that one session reports its value exactly once.
        /// </summary>
        private bool _alreadySubmitted;

        public NumericInputPickerViewModel()
        {
            KeyPad = new KeyPadViewModel();
            KeyPad.IsSubmitEnabled = true;
            KeyPad.KeyTapped = OnKeyPadKeyTapped;
            KeyPad.SubmitTapped = OnKeyPadSubmitTapped;
            KeyPad.ClearTapped = OKeyPadClearTapped;
            KeyPad.BackspaceTapped = OnKeyPadBackspaceTapped;
            KeyPad.MinusSignTapped = OnKeypadMinusSignTapped;

            NumberButton = new DecimalButtonsViewModel("");
            // Defaults are decimals on and negatives off; callers can change both after
            // construction.
            EnableDecimals(true);
            EnableNegatives(false);

            SetCustomSize(-1, 200);
            VerticalContentAlignment = LayoutOptions.End;
        }

        protected override void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            _alreadySubmitted = false;

            if (!_isListeningToKeyboard)
            {
                MessagingCenter.Subscribe<string>(this, "KeyPressed", (key) =>
                {
                    KeyPad.PhysicalKeyPressed(key);
                });
                _isListeningToKeyboard = true;
            }
        }

        protected override void OnBeforeClose()
        {
            base.OnBeforeClose();
            MessagingCenter.Unsubscribe<string>(this, "KeyPressed");
            _isListeningToKeyboard = false;
            // Closing without pressing submit still delivers the typed value through Submitted.
            if (!_alreadySubmitted)
            {
                OnKeyPadSubmitTapped();
            }
            Closed?.Invoke();
        }

        public void Focus()
        {
            NumberButton?.Focus();
        }

        public void SetValue(double input)
        {
            NumberButton?.SetValue(input);
        }

        public void EnableDecimals(bool allowDecimals)
        {
            KeyPad.EnableDecimals(allowDecimals);
            // Decimals are set on both the keypad and NumberButton, so the two stay in agreement.
            NumberButton.AllowDecimals = allowDecimals;
        }

        public void EnableNegatives(bool allowNegatives)
        {
            KeyPad.EnableNegatives(allowNegatives);
        }

        private void OnKeypadMinusSignTapped()
        {
            NumberButton?.OnKeypadMinusSignTapped();
        }

        private void OnKeyPadKeyTapped(string key)
        {
            NumberButton?.OnKeyPadKeyTapped(key);
        }

        private void OnKeyPadSubmitTapped()
        {
            if (NumberButton != null)
            {
                Submitted?.Invoke(NumberButton.GetDecimalResult());
                // Set after Submitted fires and before Close, so OnBeforeClose skips a second
                // submit.
                _alreadySubmitted = true;
                Close(true);
            }
        }

        private void OnKeyPadBackspaceTapped()
        {
            NumberButton?.OnKeyPadBackspaceTapped();
        }

        private void OKeyPadClearTapped()
        {
            NumberButton?.OnKeyPadClearTapped();
        }
    }
}
