using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels.Pin
{
    /// <summary>
    /// What the PIN screen is opened for, and the screen that asked for it (told about the result
    /// and returned to).
    /// </summary>
    public class PinNavigationParameter
    {
        public PinNavigationParameter(PinScreenMode pinScreenMode, BaseViewModel returnToViewModel = null)
        {
            PinScreenMode = pinScreenMode;
            ReturnToViewModel = returnToViewModel;
        }

        public PinScreenMode PinScreenMode { get; }

        public BaseViewModel ReturnToViewModel { get; }
    }
}
