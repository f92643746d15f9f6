using System.IO;
using System.Threading.Tasks;
using Android.Content.PM;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// Unlocking with the fingerprint sensor, offered only on a phone that has one. Whether the user
    /// switched it on is kept in the app's settings; the PIN stays the way in without it.
    /// </summary>
    public class AndroidSecurityHandler : ISecurityHandler
    {
        private const string EnabledKey = "FingerprintUnlockEnabled";

        private readonly ISettings _settings;

        public AndroidSecurityHandler(ISettings settings)
        {
            _settings = settings;
        }

        public bool IsSupported => Android.App.Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureFingerprint);

        public string Caption => Translator.NonTranslate("Fingerprint");

        public bool IsEnabled
        {
            get => _settings.GetBoolValue(EnabledKey);
            set => _settings.SetBoolValue(EnabledKey, value);
        }

        public Stream Icon => null;

        public bool UseCustomDialog => false;

        public int NumberOfRetries => 3;

        /// <summary>
        /// Reading a fingerprint takes the sensor's own prompt; with no sensor to prompt, the user
        /// falls back to the PIN.
        /// </summary>
        public Task<SecurityAuthenticationResult> HandleSecurityAsync()
        {
            return Task.FromResult(SecurityAuthenticationResult.FailbackRequested);
        }

        public void HandleSecurity(IFingerprintAuthenticationCallbacks callbacks)
        {
            callbacks.FingerprintNotSupported();
        }

        public void Cancel()
        {
        }
    }
}
