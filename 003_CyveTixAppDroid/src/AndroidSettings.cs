using System.Net;
using CyveTix.DataSources.Interfaces;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// The app's settings, kept in the device's preferences. Objects and push identifiers are stored
    /// as JSON; a missing key reads as the type's default.
    /// </summary>
    public class AndroidSettings : ISettings
    {
        private const string UserNameKey = "CredentialUserName";
        private const string PasswordKey = "CredentialPassword";
        private const string DomainKey = "CredentialDomain";

        public void SetStringValue(string settingKey, string value) => Preferences.Set(settingKey, value);

        public string GetStringValue(string settingKey) => Preferences.Get(settingKey, null);

        public void SetBoolValue(string settingKey, bool value) => Preferences.Set(settingKey, value);

        public bool GetBoolValue(string settingKey) => Preferences.Get(settingKey, false);

        public bool GetBoolValue(string settingKey, bool defaultValue) => Preferences.Get(settingKey, defaultValue);

        public void SetIntValue(string settingKey, int value) => Preferences.Set(settingKey, value);

        public int GetIntValue(string settingKey) => Preferences.Get(settingKey, 0);

        public int GetIntValue(string settingKey, int defaultValue) => Preferences.Get(settingKey, defaultValue);

        public void SetLongValue(string settingKey, long value) => Preferences.Set(settingKey, value);

        public long GetLongValue(string settingKey) => Preferences.Get(settingKey, 0L);

        /// <summary>
        /// Null removes the stored credentials.
        /// </summary>
        public void SetCredentials(NetworkCredential credential)
        {
            if (credential == null)
            {
                Preferences.Remove(UserNameKey);
                Preferences.Remove(PasswordKey);
                Preferences.Remove(DomainKey);
                return;
            }

            Preferences.Set(UserNameKey, credential.UserName);
            Preferences.Set(PasswordKey, credential.Password);
            Preferences.Set(DomainKey, credential.Domain);
        }

        public NetworkCredential GetCredentials()
        {
            if (!Preferences.ContainsKey(UserNameKey))
            {
                return null;
            }

            return new NetworkCredential(Preferences.Get(UserNameKey, null), Preferences.Get(PasswordKey, null), Preferences.Get(DomainKey, null));
        }

        public void SetObject<T>(string settingKey, T value) => Preferences.Set(settingKey, JsonConvert.SerializeObject(value));

        public T GetObject<T>(string settingKey)
        {
            var json = Preferences.Get(settingKey, null);
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public void SetPushIdentifier(string settingKey, object value) => SetObject(settingKey, value);

        public object GetPushIdentifier(string settingKey) => GetObject<object>(settingKey);

        public void Clear() => Preferences.Clear();
    }
}
