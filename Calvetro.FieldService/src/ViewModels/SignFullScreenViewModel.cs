/*
 * Drives a full-screen landscape signature pad. While the view is shown, the orientation is locked
 * to landscape and re-locked after each orientation change, and the sliding menu is locked; all of
 * these are released when the view disappears. Each completed stroke or clear captures the pad as
 * a PNG (black ink on white) together with its strokes into the shared Parameter. A stroke enables
 * Done and a clear disables it; Done hands the captured image and strokes to the Parameter's
 * SignatureSet callback. The title bar shows Offline, Disconnected or Connected, based on a
 * setting and on network access.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using Calvetro.FieldService.Controls.ViewModels;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using SignaturePad.Forms;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Calvetro.FieldService.ViewModels
{
    public class SignFullScreenViewModel : BaseFieldServiceViewModel, ISignFullScreenViewModel
    {
        #region Public Constructors

        /// <summary>
        /// The commands, title bar and button view models are created once here; the Done button is
        /// bound to DoneCommand, so pressing it runs HandleDone.
        /// </summary>
        public SignFullScreenViewModel(
            CyveTix.App.Helpers.INavigationService service,
            ISettings settings)
        {
            this._settings = settings;
            this._service = service;
            this.ClearedCommand = new Command(this.HandleCleared);
            this.StrokeCompletedCommand = new Command(this.HandleStrokeCompleted);
            this.DoneCommand = new Command(this.HandleDone);
            this.TitleBar = new ConnectionTitlebarViewModel(Translator.Translate("40861", "Sign"), string.Empty, true);
            this.DoneButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.OK), Translator.Translate("1381", "Done"), false, true, false, false, false)
            {
                Command = this.DoneCommand
            };
        }

        #endregion Public Constructors

        #region Public Properties

        public string ClearText
        {
            get { return Translator.Translate("18360", "Clear"); }
        }

        public IconLabelButtonViewModel DoneButton
        {
            get { return this._doneButton; }
            set
            {
                // Assigning an equal value returns early so bindings get no redundant
                // PropertyChanged; every setter below follows the same rule.
                if (object.Equals(this._doneButton, value))
                {
                    return;
                }

                this._doneButton = value;
                this.RaisePropertyChanged(nameof(DoneButton));
            }
        }

        public ConnectionTitlebarViewModel TitleBar
        {
            get { return this._titleBar; }
            set
            {
                if (object.Equals(this._titleBar, value))
                {
                    return;
                }

                this._titleBar = value;
                this.RaisePropertyChanged(nameof(TitleBar));
            }
        }

        /// <summary>
        /// Shared with the caller: the stroke and clear handlers write Image and Strokes into it,
        /// OnInitialized reads Strokes back, and HandleDone forwards both. It is expected to be set
        /// before the pad raises stroke or clear events, since those handlers write into it.
        /// </summary>
        public SignFullScreenParameter Parameter
        {
            get { return this._parameter; }
            set
            {
                if (object.Equals(this._parameter, value))
                {
                    return;
                }

                this._parameter = value;
                this.RaisePropertyChanged(nameof(Parameter));
            }
        }

        /// <summary>
        /// Set to false on initialization and after a clear, and to true after each completed
        /// stroke.
        /// </summary>
        public bool IsDoneButtonEnabled
        {
            get { return this._isDoneButtonEnabled; }
            set
            {
                if (this._isDoneButtonEnabled == value)
                {
                    return;
                }

                this._isDoneButtonEnabled = value;
                this.RaisePropertyChanged(nameof(IsDoneButtonEnabled));
            }
        }

        public string SignHereText
        {
            get { return Translator.Translate("40922", "Sign here"); }
        }

        /// <summary>
        /// Assigned from outside this class; OnInitialized restores saved strokes only if it is
        /// already set at that point.
        /// </summary>
        public SignaturePadView SignatureView
        {
            get { return this._signatureView; }
            set
            {
                if (object.Equals(this._signatureView, value))
                {
                    return;
                }

                this._signatureView = value;
                this.RaisePropertyChanged(nameof(SignatureView));
            }
        }

        public ICommand ClearedCommand
        {
            get { return this._clearedCommand; }
            set
            {
                if (object.Equals(this._clearedCommand, value))
                {
                    return;
                }

                this._clearedCommand = value;
                this.RaisePropertyChanged(nameof(ClearedCommand));
            }
        }

        public ICommand StrokeCompletedCommand
        {
            get { return this._strokeCompletedCommand; }
            set
            {
                if (object.Equals(this._strokeCompletedCommand, value))
                {
                    return;
                }

                this._strokeCompletedCommand = value;
                this.RaisePropertyChanged(nameof(StrokeCompletedCommand));
            }
        }

        public ICommand DoneCommand
        {
            get { return this._doneCommand; }
            set
            {
                if (object.Equals(this._doneCommand, value))
                {
                    return;
                }

                this._doneCommand = value;
                this.RaisePropertyChanged(nameof(DoneCommand));
            }
        }

        public void Close()
        {
            this._service.GoBack();
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// The orientation lock, handler subscription and menu lock set up here are undone in
        /// OnViewIsDisappearing. Strokes are copied back onto the pad only when Parameter,
        /// SignatureView and a non-empty stroke collection all exist.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
            CrossDeviceOrientation.Current.OrientationChanged += this.Current_OrientationChanged;
            this.SetSlidingMenuLocked(true);
            this.IsDoneButtonEnabled = false;
            this.HandleReachability();
            this.IsLoading = false;
            if (Parameter != null && this.SignatureView != null && Parameter.Strokes != null && Parameter.Strokes.Any())
            {
                this.SignatureView.Strokes = Parameter.Strokes;
            }
        }

        /// <summary>
        /// Checks in priority order. The FieldServiceLocal setting wins and shows Offline even with
        /// internet available. Otherwise any access other than full Internet (for example
        /// ConstrainedInternet or None) shows Disconnected, and only Internet shows Connected.
        /// </summary>
        protected override void HandleReachability()
        {
            base.HandleReachability();
            if (this._settings.GetBoolValue("FieldServiceLocal"))
            {
                this.TitleBar.SetStatus(Controls.ViewModels.ConnectionStatus.Offline);
                return;
            }

            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                this.TitleBar.SetStatus(Controls.ViewModels.ConnectionStatus.Disconnected);
                return;
            }

            this.TitleBar.SetStatus(Controls.ViewModels.ConnectionStatus.Connected);
        }

        /// <summary>
        /// Reverses the changes made in OnInitialized so later pages are not stuck in landscape or
        /// with a locked menu; unsubscribing also stops this instance from re-locking the
        /// orientation after it leaves.
        /// </summary>
        protected override void OnViewIsDisappearing(object sender, EventArgs e)
        {
            base.OnViewIsDisappearing(sender, e);
            this.SetSlidingMenuLocked(false);
            CrossDeviceOrientation.Current.UnlockOrientation();
            CrossDeviceOrientation.Current.OrientationChanged -= this.Current_OrientationChanged;
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Builds a new SignFullScreenParameter carrying this instance and the last captured image
        /// and strokes, and passes it to the caller's SignatureSet callback; if Parameter or the
        /// callback is null, nothing happens.
        /// </summary>
        private void HandleDone(object obj)
        {
            this.Parameter?.SignatureSet?.Invoke(this, new SignFullScreenParameter()
            {
                Instance = this,
                Image = this.Parameter.Image,
                Strokes = this.Parameter.Strokes
            });
        }

        /// <summary>
        /// Reapplies the landscape lock whenever the device reports another orientation, for
        /// example portrait after a rotation.
        /// </summary>
        private void Current_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (e.Orientation != DeviceOrientations.Landscape)
            {
                CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
            }
        }

        /// <summary>
        /// Disables Done, then captures the now-blank pad and its strokes so that Parameter no
        /// longer holds the cleared signature.
        /// </summary>
        private async void HandleCleared()
        {
            this.IsDoneButtonEnabled = false;
            this.Parameter.Image =
                await this.SignatureView?.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
            this.Parameter.Strokes = this.SignatureView?.Strokes;
        }

        /// <summary>
        /// Enables Done, then refreshes Parameter's image and strokes after each stroke; the image
        /// is stored only once the awaited capture completes, which is after the command has
        /// returned.
        /// </summary>
        private async void HandleStrokeCompleted()
        {
            this.IsDoneButtonEnabled = true;
            this.Parameter.Image =
                await this.SignatureView?.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White);
            this.Parameter.Strokes = this.SignatureView?.Strokes;
        }

        #endregion Private Methods

        #region Private Fields

        /// <summary>
        /// Used by Close to navigate back.
        /// </summary>
        private CyveTix.App.Helpers.INavigationService _service;

        /// <summary>
        /// Read in HandleReachability for the FieldServiceLocal flag.
        /// </summary>
        private ISettings _settings;

        private IconLabelButtonViewModel _doneButton;

        private ConnectionTitlebarViewModel _titleBar;

        private SignFullScreenParameter _parameter;

        private bool _isDoneButtonEnabled;

        private SignaturePadView _signatureView;

        private ICommand _clearedCommand;

        private ICommand _strokeCompletedCommand;

        private ICommand _doneCommand;
        #endregion Private Fields
    }
}
