/*
 * A popup view model for security settings lets the user turn PIN protection on or off, change the
 * PIN, and toggle an extra security check supplied by the injected security handler. Each time the
 * view appears, it reads the stored PIN and sets UsePin, and the UsePin setter then updates the
 * edit and authorization properties. The enable and edit commands open an unclosable full-screen
 * PIN popup with a mode and this view model, and they do not change state themselves. The public
 * success methods then update the flags and raise Changed.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.App.ViewModels.Pin;
using CyveTix.DataSources.Interfaces;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.UserSettings
{
    public class SecuritySettingsViewModel : BasePopupViewModel, ISecuritySettingsViewModel
    {
        #region Fields
        readonly INavigationService _navigationService;
        readonly ICoreSettings _settings;
        readonly ICoreApplicationInfo _applicationInfo;
        /// <summary>
        /// May be null, so each use below checks it first.
        /// </summary>
        ISecurityHandler _securityHandler;
        /// <summary>
        /// Stays false while OnViewIsAppearing awaits the stored PIN, and the command handlers
        /// return early, so a tap during loading cannot act on a stale UsePin.
        /// </summary>
        bool _isInitialized;
        #endregion

        #region Properties


        public string PinText => Translator.Translate("41810", "Protect with PIN");
        public string EditPinLabel => Translator.Translate("41656", "Change PIN");
        public string AdminRequiresPinLabel => Translator.Translate("41812", "Your system administrator requires you to set a PIN for this app.");

        bool adminRequiresPin;
        public bool AdminRequiresPin
        {
            set
            {
                if (adminRequiresPin == value) return;
                adminRequiresPin = value;
                RaisePropertyChanged(PropertyName.AdminRequiresPin);
            }
            get => adminRequiresPin;
        }

        bool pinEnabled;
        /// <summary>
        /// Gates HandleEnablePinCommand. OnInitialized sets it false when a PIN is enforced, so the
        /// user can then neither create nor remove a PIN through that command.
        /// </summary>
        public bool PinEnabled
        {
            set
            {
                if (pinEnabled == value) return;
                pinEnabled = value;
                RaisePropertyChanged(PropertyName.PinEnabled);
            }
            get => pinEnabled;
        }

        string authorizationText;
        public string AuthorizationText
        {
            set
            {
                // Ordinal comparison, so a change in case alone still raises PropertyChanged.
                if (string.Equals(authorizationText, value, StringComparison.Ordinal)) return;
                authorizationText = value;
                RaisePropertyChanged(PropertyName.AuthorizationText);
            }
            get => authorizationText;
        }

        Stream authorizationIcon;
        public Stream AuthorizationIcon
        {
            set
            {
                // Stream does not override Equals, so this is a reference check: a new stream
                // instance always notifies.
                if (Equals(authorizationIcon, value)) return;
                authorizationIcon = value;
                RaisePropertyChanged(PropertyName.AuthorizationIcon);
            }
            get => authorizationIcon;
        }

        /// <summary>
        /// Public delegate field, invoked after state changes and null-checked because nothing may
        /// be attached.
        /// </summary>
        public System.Action Changed;
        public Stream PINIcon => SvgIconLoader.GetStream(CoreIcons.PIN);
        public Stream EditIcon => SvgIconLoader.GetStream(CoreIcons.Edit);

        bool _usePin;
        /// <summary>
        /// The cascade below runs only when the value actually changes. Setting true with a handler
        /// present copies its enabled state, icon, caption and support flag. Setting false hides
        /// the authorization row but leaves UseAuthorization unchanged.
        /// </summary>
        public bool UsePin
        {
            set
            {
                if (_usePin == value) return;
                _usePin = value;
                RaisePropertyChanged(PropertyName.UsePin);
                EditPinVisible = value;
                if (value && _securityHandler != null)
                {
                    UseAuthorization = _securityHandler.IsEnabled;
                    AuthorizationIcon = _securityHandler.Icon;
                    AuthorizationText = _securityHandler.Caption;
                    AuthorizationVisible = _securityHandler.IsSupported;
                }
                else
                {
                    AuthorizationVisible = false;
                }
            }
            get => _usePin;
        }

        bool editPinVisible;

        public bool EditPinVisible
        {
            set
            {
                if (editPinVisible == value) return;
                editPinVisible = value;
                RaisePropertyChanged(PropertyName.EditPinVisible);
            }
            get => editPinVisible;
        }

        bool _useAuthorization;
        public bool UseAuthorization
        {
            set
            {
                if (_useAuthorization == value) return;
                _useAuthorization = value;
                RaisePropertyChanged(PropertyName.UseAuthorization);
            }
            get => _useAuthorization;
        }

        bool authorizationVisible;

        public bool AuthorizationVisible
        {
            set
            {
                if (authorizationVisible == value) return;
                authorizationVisible = value;
                RaisePropertyChanged(PropertyName.AuthorizationVisible);
            }
            get => authorizationVisible;
        }


        #endregion

        #region Commands

        public ICommand EnablePinCommand { get; }
        /// <summary>
        /// Picks the popup mode from the current UsePin: with no PIN stored it opens CreatePin,
        /// otherwise RemovePin. UsePin itself is only changed later by the success callbacks.
        /// </summary>
        void HandleEnablePinCommand()
        {
            if (!PinEnabled) return;
            if (!_isInitialized) return;

            if (!UsePin)
                _navigationService.ShowFullScreenUnClosablePopup<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.CreatePin, this));
            else
                _navigationService.ShowFullScreenUnClosablePopup<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.RemovePin, this));
        }
        
        /// <summary>
        /// Clears UsePin, which hides the edit and authorization rows, and also turns authorization
        /// off in both this view model and the handler, so the extra check is not left enabled
        /// without a PIN.
        /// </summary>
        public void PinRemovedWithSuccess()
        {
            UsePin = false;
            UseAuthorization = false;
            if (_securityHandler != null)
            {
                _securityHandler.IsEnabled = false;
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// Setting UsePin to true also pulls the handler's current state into the authorization
        /// properties.
        /// </summary>
        public void PinEnabledWithSuccess()
        {
            UsePin = true;
            Changed?.Invoke();
        }

        /// <summary>
        /// Changed is raised only when a handler exists, because otherwise nothing persistent was
        /// switched on.
        /// </summary>
        public void VerifiedWithSuccess()
        {
            UseAuthorization = true;
            if (_securityHandler != null)
            {
                _securityHandler.IsEnabled = true;
                Changed?.Invoke();
            }
        }



        public ICommand EditPinCommand { get; }
        void HandleEditPinCommand()
        {
            // The navigation call is not awaited, so IsLoading covers only its synchronous part
            // and is false again immediately afterwards.
            IsLoading = true;
            _navigationService.ShowFullScreenUnClosablePopup<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.ChangePin, this));
            IsLoading = false;
        }

        public ICommand EnableAuthorizationCommand { get; }
        /// <summary>
        /// Turning the check on requires verification through the VerifySecurity popup. Turning it
        /// off happens directly, without a PIN. Changed fires in both branches, including right
        /// after the popup opens and before any verification.
        /// </summary>
        void HandleEnableAuthorizationCommand()
        {
            if (!_isInitialized) return;
            if (!UseAuthorization)
                _navigationService.ShowFullScreenUnClosablePopup<IInputPinViewModel>(new PinNavigationParameter(PinScreenMode.VerifySecurity, this));
            else
            {
                UseAuthorization = false;
                if (_securityHandler != null)
                {
                    _securityHandler.IsEnabled = false;
                }
            }
            Changed?.Invoke();
        }

        #endregion

        #region Constructor

        public SecuritySettingsViewModel(INavigationService navigationService,
                                         ICoreSettings settings,
                                         ICoreApplicationInfo applicationInfo,
                                         ISecurityHandler securityHandler)

        {
            // Name under which this screen is reported to analytics.
            AnalyticsScreenName = "PinOptions";
            _navigationService = navigationService;
            _settings = settings;
            _applicationInfo = applicationInfo;
            _securityHandler = securityHandler;
            VerticalContentAlignment = Xamarin.Forms.LayoutOptions.End;
            // Lets the popup be dismissed with a swipe down, unlike the PIN popups it opens.
            CanBeClosedViaSwipeDown = true;
            SetTitle(Translator.Translate("32783", "Security"));

            EditPinCommand = new Command(HandleEditPinCommand);
            EnablePinCommand = new Command(HandleEnablePinCommand);
            EnableAuthorizationCommand = new Command(HandleEnableAuthorizationCommand);
        }

        #endregion
        /// <summary>
        /// When IsPinEnforced is true, the administrator notice is shown and PinEnabled is false.
        /// Otherwise the notice is hidden and the toggle is active.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            IsLoading = false;
            if (_applicationInfo.IsPinEnforced)
            {
                AdminRequiresPin = true;
                PinEnabled = false;
                return;
            }
            AdminRequiresPin = false;
            PinEnabled = true;
        }

        /// <summary>
        /// _isInitialized is cleared before the await and set again afterwards, so commands are
        /// ignored while the PIN loads. A null or empty PIN counts as no PIN.
        /// </summary>
        protected override async void OnViewIsAppearing(object sender, EventArgs e)
        {
            base.OnViewIsAppearing(sender, e);
            _isInitialized = false;
            var pin = await _settings.GetPINCode();
            UsePin = !string.IsNullOrEmpty(pin);
            _isInitialized = true;
        }

        /// <summary>
        /// nameof constants keep the PropertyChanged names in step with the property names if they
        /// are renamed.
        /// </summary>
        private static class PropertyName
        {
            public const string AdminRequiresPin = nameof(SecuritySettingsViewModel.AdminRequiresPin);
            public const string PinEnabled = nameof(SecuritySettingsViewModel.PinEnabled);
            public const string AuthorizationText = nameof(SecuritySettingsViewModel.AuthorizationText);
            public const string AuthorizationIcon = nameof(SecuritySettingsViewModel.AuthorizationIcon);
            public const string UsePin = nameof(SecuritySettingsViewModel.UsePin);
            public const string EditPinVisible = nameof(SecuritySettingsViewModel.EditPinVisible);
            public const string UseAuthorization = nameof(SecuritySettingsViewModel.UseAuthorization);
            public const string AuthorizationVisible = nameof(SecuritySettingsViewModel.AuthorizationVisible);
        }
    }

    /// <summary>
    /// Holds a single IsBasicMode flag, which defaults to false.
    /// </summary>
    public class SettingConfigurationParameter
    {
        public bool IsBasicMode { get; set; } = false;
    }
}
