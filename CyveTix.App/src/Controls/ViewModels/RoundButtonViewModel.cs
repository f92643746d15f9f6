/*
 * A view model for a round icon button holds its colours, size, enabled state and an optional
 * numeric badge. Each property setter returns early on an unchanged value, so OnPropertyChanged
 * runs only on a real change. The constructor reads two colours and a border flag from application
 * resources, derives the sizes from the small flag and the device idiom, then hands the count to
 * SetCounter. SetCounter picks the badge font size and margin from how large the count is, and
 * RotateIcon animates the icon through the attached view.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Controls.Views;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels {
    public class RoundButtonViewModel : BaseUserControl<RoundButtonView> {
        private bool _isIconVisible = true;
        /// <summary>
        /// _isSmall has no property; it is set once in the constructor and read by SetCounter to
        /// pick the smaller font sizes.
        /// </summary>
        private bool _isSmall = false;
        private bool _isVisible = true;
        private bool _isDoingAction = false;
        private ICommand _command;
        private Stream _icon;
        private Color _backgroundColor;
        private Color _foregroundColor;
        private bool _inputTransparent;
        private string _counter;
        private bool _counterVisible;
        private Thickness _counterMargin;
        private double _size;
        private Thickness _margin;
        private double _fontSize;
        private double _borderSize;

        public bool IsIconVisible {
            get { return _isIconVisible; }
            set {
                if (_isIconVisible == value) return;
                _isIconVisible = value;
                OnPropertyChanged(nameof(IsIconVisible));
            }
        }

        public bool IsDoingAction {
            get { return _isDoingAction; }
            set {
                if (_isDoingAction == value) return;
                _isDoingAction = value;
                OnPropertyChanged(nameof(IsDoingAction));
                // Hides the icon while an action runs and shows it again when the action ends;
                // setting IsIconVisible directly afterwards overrides this until IsDoingAction
                // next changes.
                IsIconVisible = !_isDoingAction;
            }
        }

        public ICommand Command {
            get { return _command; }
            set {
                if (Equals(_command, value)) return;
                _command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        public Stream Icon {
            get { return _icon; }
            set {
                if (Equals(_icon, value)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public Color BackgroundColor {
            get { return _backgroundColor; }
            set {
                if (_backgroundColor == value) return;
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public Color ForegroundColor {
            get { return _foregroundColor; }
            set {
                if (_foregroundColor == value) return;
                _foregroundColor = value;
                OnPropertyChanged(nameof(ForegroundColor));
            }
        }

        public bool InputTransparent {
            get { return _inputTransparent; }
            set {
                if (_inputTransparent == value) return;
                _inputTransparent = value;
                OnPropertyChanged(nameof(InputTransparent));
            }
        }

        public string Counter {
            get { return _counter; }
            set {
                // Ordinal comparison treats null and an empty string as different, so switching
                // between them raises a change.
                if (string.Equals(_counter, value, StringComparison.Ordinal)) return;
                _counter = value;
                OnPropertyChanged(nameof(Counter));
            }
        }

        public bool CounterVisible {
            get { return _counterVisible; }
            set {
                if (_counterVisible == value) return;
                _counterVisible = value;
                OnPropertyChanged(nameof(CounterVisible));
            }
        }

        public Thickness CounterMargin {
            get { return _counterMargin; }
            set {
                if (_counterMargin == value) return;
                _counterMargin = value;
                OnPropertyChanged(nameof(CounterMargin));
            }
        }

        public double Size {
            get { return _size; }
            set {
                if (_size == value) return;
                _size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        public bool IsVisible {
            get { return _isVisible; }
            set {
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public Thickness Margin {
            get { return _margin; }
            set {
                if (_margin == value) return;
                _margin = value;
                OnPropertyChanged(nameof(Margin));
            }
        }

        public double FontSize {
            get { return _fontSize; }
            set {
                if (_fontSize == value) return;
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public double BorderSize {
            get { return _borderSize; }
            set {
                if (_borderSize == value) return;
                _borderSize = value;
                OnPropertyChanged(nameof(BorderSize));
            }
        }

        public RoundButtonViewModel(Stream icon, bool isEnabled = true, bool isSmall = false, int counter = -1, bool isFilled = true) {
            this.ForegroundColor = (Color)Application.Current.Resources["PageBackground"];
            this.BackgroundColor = (Color)Application.Current.Resources["RoundButtonColor"];
            this.Icon = icon;
            this.Margin = new Thickness(24);
            this.InputTransparent = !isEnabled;
            // Stored before SetCounter runs below, because SetCounter reads _isSmall to choose the
            // font size.
            this._isSmall = isSmall;
            // Small buttons are 24 on any device; otherwise phones get 52 and other idioms get 64.
            this.Size = isSmall ? 24 : (Device.Idiom == TargetIdiom.Phone ? 52 : 64);
            // Must follow Size: with extra borders a 52 phone button gets a 60 border, and
            // otherwise the border equals Size.
            this.BorderSize = (bool)Application.Current.Resources["ButtonsHaveExtraBorders"] ? Size + 8 : Size;
            // The default of -1 hides the counter.
            SetCounter(counter);
            // An unfilled button is the icon in the button colour on no background.
            if (!isFilled) {
                this.ForegroundColor = this.BackgroundColor;
                this.BackgroundColor = Color.Transparent;
            }
        }

        public async void RotateIcon(int rotation, uint duration = 200) {
            // The null-conditional chain yields null when View is not a RoundButtonView or has no
            // icon, and the method then does nothing; rotation is the target angle passed to
            // RotateTo with linear easing.
            var rotateTask = (View as RoundButtonView)?.GetIcon()?.RotateTo(rotation, duration, Easing.Linear);
            if (rotateTask == null) return;
            await rotateTask;
        }

        public void SetCounter(int counter) {
            // Only -1 hides the counter; any other number is shown, negative ones included.
            if (counter != -1) {
                Counter = counter.ToString();
                CounterVisible = true;
                int margin = 0;
                // The font shrinks as the digits grow: 7 gives 24 (small 14), 42 gives 18 (small
                // 12), and 150 gives 14 (small 10) plus a left margin of 5.
                FontSize = _isSmall ? 14 : 24;
                if (counter >= 10) FontSize = _isSmall ? 12 : 18;
                if (counter >= 100) {
                    FontSize = _isSmall ? 10 : 14;
                    margin = 5;
                }
                CounterMargin = new Thickness( margin, 0, 0, 0);
            }
            else {
                CounterVisible = false;
                // This size ignores _isSmall, and Counter keeps its last text while the badge is
                // hidden.
                FontSize = 24;
            }
        }
    }
}
