/*
 * Turns taps on the on-screen keys and presses on a hardware keyboard into the same callbacks,
 * which the owner assigns before use. The pad keeps no typed text itself; it only forwards key
 * strings, and the owner builds the number. Submit is guarded by IsSubmitEnabled on both paths,
 * while the decimal and negative settings are checked only for hardware keys.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// The on-screen number pad: digits, the decimal separator, minus, backspace, clear and
    /// submit, each reported through its action. Keys of a physical keyboard go the same way.
    /// </summary>
    public class KeyPadViewModel : BaseUserControl<KeyPadView>
    {
        /// <summary>
        /// These are public fields, not events: assigning one replaces any earlier handler, and a
        /// key whose action is unassigned does nothing.
        /// </summary>
        public Action<string> KeyTapped;
        public Action SubmitTapped;
        public Action ClearTapped;
        public Action BackspaceTapped;
        public Action MinusSignTapped;

        public KeyPadViewModel()
        {
            KeyCommand = new Command<string>(key => KeyTapped?.Invoke(key));
            SubmitCommand = new Command(() =>
            {
                if (IsSubmitEnabled)
                {
                    SubmitTapped?.Invoke();
                }
            });
            ClearCommand = new Command(() => ClearTapped?.Invoke());
            BackspaceCommand = new Command(() => BackspaceTapped?.Invoke());
            MinusSignCommand = new Command(() => MinusSignTapped?.Invoke());
        }

        public ICommand KeyCommand { get; }

        public ICommand SubmitCommand { get; }

        public ICommand ClearCommand { get; }

        public ICommand BackspaceCommand { get; }

        public ICommand MinusSignCommand { get; }

        public bool IsSubmitEnabled { get; set; }

        public bool AreDecimalsEnabled { get; private set; }

        public bool AreNegativesEnabled { get; private set; }

        /// <summary>
        /// Read on every access, so a change of culture takes effect with the next key.
        /// </summary>
        public string DecimalSeparator => System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        public void EnableDecimals(bool allowDecimals)
        {
            AreDecimalsEnabled = allowDecimals;
        }

        public void EnableNegatives(bool allowNegatives)
        {
            AreNegativesEnabled = allowNegatives;
        }

        /// <summary>
        /// A key from a hardware keyboard: digits and the separator are typed, Enter submits.
        /// </summary>
        public void PhysicalKeyPressed(string key)
        {
            // Null or empty keys are ignored, as is any key that no branch below matches.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // Only single characters count as digits; a key name such as "NumPad5" falls through
            // and is ignored.
            if (key.Length == 1 && char.IsDigit(key[0]))
            {
                KeyTapped?.Invoke(key);
            }
            else if ((key == "." || key == ",") && AreDecimalsEnabled)
            {
                // Both "." and "," are forwarded as the culture's separator, so the owner only
                // ever sees one separator; with a comma culture, a "." press arrives as ",".
                KeyTapped?.Invoke(DecimalSeparator);
            }
            else if (key == "-" && AreNegativesEnabled)
            {
                MinusSignTapped?.Invoke();
            }
            else if (key == "Back" || key == "Backspace" || key == "Del")
            {
                BackspaceTapped?.Invoke();
            }
            else if ((key == "Enter" || key == "Return") && IsSubmitEnabled)
            {
                SubmitTapped?.Invoke();
            }
        }
    }
}
