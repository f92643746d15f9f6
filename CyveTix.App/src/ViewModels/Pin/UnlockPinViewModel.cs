/*
 * Unlocks the app through either the device's fingerprint check or the PIN pad. The fingerprint
 * check is tried once when the screen initialises; the PIN pad's code is compared with the stored
 * PIN. Both paths end in Unlock, which marks the app unlocked and tells the navigation service.
 * When Parameter is true, Unlock also hands control back to the application. The security handler
 * is optional, and every use of it tolerates null.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using DryIoc;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels.Pin
{
    /// <summary>
    /// The lock screen: the stored PIN, or the device's fingerprint when it is switched on,
    /// unlocks the app. Parameter tells whether the app came back from the background.
    /// </summary>
    public class UnlockPinViewModel : PinPadViewModel, IUnlockPinViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ICoreSettings _settings;
        private readonly ICoreApplicationInfo _applicationInfo;
        private readonly ISecurityHandler _securityHandler;

        public UnlockPinViewModel(INavigationService navigationService, ICoreSettings settings, ICoreApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "UnlockPin";
            _navigationService = navigationService;
            _settings = settings;
            _applicationInfo = applicationInfo;
            // ReturnDefault gives null instead of throwing when no handler is registered. With no
            // container at all, the ?. also leaves the field null.
            _securityHandler = IoC.Container?.Resolve<ISecurityHandler>(IfUnresolved.ReturnDefault);

            Message = Translator.TranslateToDo("Enter your PIN");
            PINButtonCommand = new Command(HandlePINButtonCommand);
        }

        /// <summary>
        /// True when the lock screen is shown because the app came back from the background.
        /// </summary>
        public bool Parameter { get; set; }

        public ICommand PINButtonCommand { get; }

        public bool IsFingerPrintDialogVisible { get; set; }

        /// <summary>
        /// Falls back to the lock icon when there is no handler or the handler has no icon.
        /// </summary>
        public Stream TouchIcon => _securityHandler?.Icon ?? SvgIconLoader.GetStream(CoreIcons.Lock);

        public Color FingerColor { get; set; } = Color.Default;

        public string FingerPrintText => _securityHandler?.Caption;

        public string FingerprintErrorText { get; set; }

        public string FingerPrintButtonText => Translator.TranslateToDo("Use PIN");

        protected override async void OnInitialized()
        {
            base.OnInitialized();
            // The fingerprint check runs only when the handler exists, is supported and is
            // enabled. Otherwise the PIN pad is the only way in.
            if (_securityHandler != null && _securityHandler.IsSupported && _securityHandler.IsEnabled)
            {
                IsFingerPrintDialogVisible = true;
                var result = await _securityHandler.HandleSecurityAsync();
                if (result == SecurityAuthenticationResult.Succeeded)
                {
                    // On success the app unlocks at once, and the dialog is not hidden first.
                    Unlock();
                    return;
                }

                // Only a Failed result gets an error text; any other non-success result clears it.
                // Either way, the dialog is hidden so the PIN pad can be used.
                FingerprintErrorText = result == SecurityAuthenticationResult.Failed ? Translator.TranslateToDo("Fingerprint not recognized") : null;
                IsFingerPrintDialogVisible = false;
            }
        }

        private void HandlePINButtonCommand()
        {
            // Cancels a running fingerprint check so the user can type the PIN instead.
            _securityHandler?.Cancel();
            IsFingerPrintDialogVisible = false;
        }

        protected override async void OnCodeEntered(string code)
        {
            // The buttons stay disabled while the stored PIN loads, so HandleButtonCommand drops
            // any digits pressed meanwhile.
            ButtonsAreEnabled = false;
            var pinCode = await _settings.GetPINCode();
            ButtonsAreEnabled = true;
            // On a mismatch the pad has already been emptied, so the user can retype at once.
            if (code == pinCode)
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "Unlocked");
                Unlock();
            }
            else
            {
                AnalyticsCore.SendEvent(AnalyticsScreenName, "WrongPIN");
                SubMessage = Translator.TranslateToDo("Wrong PIN, try again");
            }
        }

        /// <summary>
        /// Back to the screens the lock covered (or on to startup); coming back from the
        /// background, the pending push navigation then runs.
        /// </summary>
        private void Unlock()
        {
            _applicationInfo.IsPinUnlocked = true;
            _navigationService.SetPinUnlocked();
            // PinDone runs only when Parameter is true and the current application implements
            // IPinDoneHandler.
            if (Parameter && Application.Current is IPinDoneHandler pinDoneHandler)
            {
                pinDoneHandler.PinDone();
            }
        }
    }
}
