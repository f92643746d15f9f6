using CyveTix.App.Droid.ControlRenderers;
using CyveTix.App.Interfaces;
using Xunit;

namespace CyveTix.App.Droid.Tests
{
    /// <summary>
    /// The high-contrast check reads the system setting through Essentials' Platform.AppContext;
    /// on the host the setting is not there, and the check reads as not high contrast.
    /// </summary>
    public class AccessibilitySettingsTests
    {
        [Fact]
        public void AppContextIsTheApplicationContext()
        {
            Assert.Same(Android.App.Application.Context, Xamarin.Essentials.Platform.AppContext);
        }

        [Fact]
        public void SystemIsHighContrastReadsFalseWhenTheSettingIsMissing()
        {
            IAccessibilitySystemSettings settings = new AccessibilitySystemSettingsRenderer();
            Assert.False(settings.SystemIsHighContrast());
        }
    }
}
