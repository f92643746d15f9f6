/*
 * Collects a PIN one digit at a time from the pad's button command and keeps it in a private
 * string. Each change raises change notices for the four dot flags. When the fourth digit arrives,
 * the pad is emptied and the code goes to the subclass's OnCodeEntered. Backspace removes the last
 * digit.
 */
using System.Windows.Input;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.Pin
{
    /// <summary>
    /// The number pad and the four code dots of the PIN screens. A complete four-digit code goes
    /// to OnCodeEntered.
    /// </summary>
    public abstract class PinPadViewModel : BasePopupViewModel
    {
        /// <summary>
        /// Number of digits the pad holds. Reaching it triggers OnCodeEntered, and presses beyond
        /// it are ignored.
        /// </summary>
        public const int CodeLength = 4;

        private string _code = string.Empty;

        protected PinPadViewModel()
        {
            IsNavigationBarVisible = false;
            ButtonCommand = new Command<string>(HandleButtonCommand);
            BackspaceCommand = new Command(HandleBackspaceCommand);
        }

        public ICommand ButtonCommand { get; }

        public ICommand BackspaceCommand { get; }

        public string Message { get; set; }

        public string SubMessage { get; set; }

        /// <summary>
        /// A dot is filled once the code is longer than its index. For example, two digits fill
        /// dots 1 and 2.
        /// </summary>
        public bool Dot1Filled => _code.Length > 0;

        public bool Dot2Filled => _code.Length > 1;

        public bool Dot3Filled => _code.Length > 2;

        public bool Dot4Filled => _code.Length > 3;

        public bool ButtonsAreEnabled { get; set; } = true;

        public bool IsPinVisible { get; set; } = true;

        public double NumberButtonSize { get; set; } = 64;

        public double NumberFontSize { get; set; } = 24;

        public int KeyColumn { get; set; }

        public int KeyRow { get; set; } = 1;

        protected abstract void OnCodeEntered(string code);

        protected void ClearCode()
        {
            SetCode(string.Empty);
        }

        /// <summary>
        /// The only writer of _code, so the dot flags always match it.
        /// </summary>
        private void SetCode(string code)
        {
            _code = code;
            OnPropertyChanged(nameof(Dot1Filled));
            OnPropertyChanged(nameof(Dot2Filled));
            OnPropertyChanged(nameof(Dot3Filled));
            OnPropertyChanged(nameof(Dot4Filled));
        }

        private void HandleButtonCommand(string digit)
        {
            // A press is dropped while a subclass has disabled the buttons, when the pad is
            // already full, or when the parameter is null or empty.
            if (!ButtonsAreEnabled || _code.Length >= CodeLength || string.IsNullOrEmpty(digit))
            {
                return;
            }

            SetCode(_code + digit);
            if (_code.Length == CodeLength)
            {
                // The code is copied before clearing. Pressing "1", "2", "3", "4" hands "1234" to
                // OnCodeEntered while the dots already show empty, ready for another attempt.
                var code = _code;
                ClearCode();
                OnCodeEntered(code);
            }
        }

        private void HandleBackspaceCommand()
        {
            // Backspace on an empty code does nothing.
            if (_code.Length > 0)
            {
                SetCode(_code.Substring(0, _code.Length - 1));
            }
        }
    }
}
