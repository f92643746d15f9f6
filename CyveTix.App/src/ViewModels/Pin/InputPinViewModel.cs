/*
 * Runs a small step machine over PIN entry. Start picks the first step from the mode, SetStep sets
 * the prompt, and OnCodeEntered receives each complete code, checks or stores it, and moves
 * between steps. Done then notifies the security settings screen if that screen asked. It leaves
 * by closing the popup, going back, or switching to the shell. Setting Parameter restarts the
 * steps, so the mode must be set before the first code arrives.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;

namespace CyveTix.App.ViewModels.Pin
{
    /// <summary>
    /// Sets, changes, removes or checks the PIN, as the parameter's mode says. A new PIN is typed
    /// twice; the current PIN is asked first when changing, removing or checking. The screen that
    /// asked is told about the result, then the PIN screen closes.
    /// </summary>
    public class InputPinViewModel : PinPadViewModel, IInputPinViewModel
    {
        private enum Step
        {
            Current,
            New,
            Confirm
        }

        private readonly INavigationService _navigationService;
        private readonly ICoreSettings _settings;
        private readonly ICoreApplicationInfo _applicationInfo;
        private PinNavigationParameter _parameter;
        private Step _step;
        private string _newCode;

        public InputPinViewModel(INavigationService navigationService, ICoreSettings settings, ICoreApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "InputPin";
            _navigationService = navigationService;
            _settings = settings;
            _applicationInfo = applicationInfo;
            AllowCloseViaHardwareBack = false;
            // Start also runs here, so until a parameter is set the screen behaves as CreatePin.
            Start();
        }

        public PinNavigationParameter Parameter
        {
            get => _parameter;
            set
            {
                _parameter = value;
                Start();
            }
        }

        /// <summary>
        /// A missing parameter means CreatePin.
        /// </summary>
        private PinScreenMode Mode => _parameter?.PinScreenMode ?? PinScreenMode.CreatePin;

        private void Start()
        {
            // Change, remove and verify first ask for the current PIN; every other mode, including
            // Enter and EnterApp, starts at choosing a new one.
            var asksCurrent = Mode == PinScreenMode.ChangePin || Mode == PinScreenMode.RemovePin || Mode == PinScreenMode.VerifySecurity;
            SetStep(asksCurrent ? Step.Current : Step.New);
            SubMessage = null;
        }

        private void SetStep(Step step)
        {
            _step = step;
            switch (step)
            {
                case Step.Current:
                    Message = Translator.TranslateToDo("Enter your current PIN");
                    break;
                case Step.New:
                    Message = Translator.TranslateToDo("Choose a PIN");
                    break;
                default:
                    Message = Translator.TranslateToDo("Enter the PIN again");
                    break;
            }
        }

        protected override async void OnCodeEntered(string code)
        {
            switch (_step)
            {
                case Step.Current:
                    // The keys are disabled only while the stored PIN is being read.
                    ButtonsAreEnabled = false;
                    var pinCode = await _settings.GetPINCode();
                    ButtonsAreEnabled = true;
                    // On a mismatch the step stays Current, so the next entry is checked again; no
                    // attempt limit is kept here.
                    if (code != pinCode)
                    {
                        SubMessage = Translator.TranslateToDo("Wrong PIN, try again");
                        return;
                    }

                    SubMessage = null;
                    if (Mode == PinScreenMode.RemovePin)
                    {
                        // RemovePin stores string.Empty and finishes without asking for a new PIN.
                        await _settings.SetPINCode(string.Empty);
                        Done();
                    }
                    else if (Mode == PinScreenMode.VerifySecurity)
                    {
                        Done();
                    }
                    else
                    {
                        // ChangePin moves on to choosing a new PIN once the current one matched.
                        SetStep(Step.New);
                    }
                    break;
                case Step.New:
                    // The first entry is held only in this field until it is confirmed.
                    _newCode = code;
                    SubMessage = null;
                    SetStep(Step.Confirm);
                    break;
                default:
                    // A mismatch returns to the New step; for example 1234 followed by 1243 asks
                    // for a new PIN again.
                    if (code != _newCode)
                    {
                        SubMessage = Translator.TranslateToDo("The PINs do not match, choose a PIN again");
                        SetStep(Step.New);
                        return;
                    }

                    await _settings.SetPINCode(code);
                    // Only a confirmed new PIN sets IsPinUnlocked; verify and remove leave it as
                    // it was.
                    _applicationInfo.IsPinUnlocked = true;
                    Done();
                    break;
            }
        }

        /// <summary>
        /// Tells the screen that asked, then closes the popup, or leaves the page.
        /// </summary>
        private async void Done()
        {
            AnalyticsCore.SendEvent(AnalyticsScreenName, "PinDone" + Mode);
            // Only a SecuritySettingsViewModel caller is notified; create and change both report
            // PinEnabledWithSuccess.
            if (_parameter?.ReturnToViewModel is SecuritySettingsViewModel securitySettings)
            {
                switch (Mode)
                {
                    case PinScreenMode.RemovePin:
                        securitySettings.PinRemovedWithSuccess();
                        break;
                    case PinScreenMode.VerifySecurity:
                        securitySettings.VerifiedWithSuccess();
                        break;
                    default:
                        securitySettings.PinEnabledWithSuccess();
                        break;
                }
            }

            // When shown as a popup, the popup is closed. Otherwise navigation returns to the
            // calling screen or to the previous page. With no page to return to, the shell becomes
            // the root.
            if (IsOpen)
            {
                await Close(true);
                if (Mode == PinScreenMode.Enter || Mode == PinScreenMode.EnterApp)
                {
                    // The PIN the server demands is set: startup goes on to the shell.
                    SetShell();
                }
            }
            else if (_parameter?.ReturnToViewModel != null)
            {
                await _navigationService.GoBackTill(_parameter.ReturnToViewModel);
            }
            else if (_navigationService.GetPreviousPage() != null)
            {
                await _navigationService.GoBack();
            }
            else
            {
                SetShell();
            }
        }

        private void SetShell()
        {
            // A tabbed menu type gets the tabbed shell; every other menu type gets the standard
            // shell.
            if (_applicationInfo.MenuType == MenuType.Tabbed)
            {
                _navigationService.SetTabbedShellPage();
            }
            else
            {
                _navigationService.SetShellPage();
            }
        }
    }
}
