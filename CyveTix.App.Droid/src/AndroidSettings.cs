/*
 * Stores the app's settings in one private shared-preferences file. Typed getters return false, 0
 * or null for a missing key. Objects and push identifiers are stored as JSON strings, and
 * credentials are kept as three separate keys.
 */
using System.Net;
using Android.Content;
using CyveTix.DataSources.Interfaces;
using Newtonsoft.Json;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// The app's settings, kept in the app's Android shared preferences. Objects and push
    /// identifiers are stored as JSON; a missing key reads as the type's default.
    /// </summary>
    public class AndroidSettings : ISettings
    {
        private const string PreferencesName = "CyveTixSettings";
        private const string UserNameKey = "CredentialUserName";
        private const string PasswordKey = "CredentialPassword";
        private const string DomainKey = "CredentialDomain";

        /// <summary>
        /// Each access fetches the preferences by the same name, so all members read and write one
        /// shared store.
        /// </summary>
        private static ISharedPreferences Preferences => Android.App.Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

        /// <summary>
        /// Apply updates the in-memory preferences at once and writes them to disk in the
        /// background. This setter and every other one use it.
        /// </summary>
        public void SetStringValue(string settingKey, string value) => Preferences.Edit().PutString(settingKey, value).Apply();

        /// <summary>
        /// Null for a missing key, which IsCurrentDefault and GetObject rely on.
        /// </summary>
        public string GetStringValue(string settingKey) => Preferences.GetString(settingKey, null);

        public void SetBoolValue(string settingKey, bool value) => Preferences.Edit().PutBoolean(settingKey, value).Apply();

        public bool GetBoolValue(string settingKey) => Preferences.GetBoolean(settingKey, false);

        public bool GetBoolValue(string settingKey, bool defaultValue) => Preferences.GetBoolean(settingKey, defaultValue);

        public void SetIntValue(string settingKey, int value) => Preferences.Edit().PutInt(settingKey, value).Apply();

        public int GetIntValue(string settingKey) => Preferences.GetInt(settingKey, 0);

        public int GetIntValue(string settingKey, int defaultValue) => Preferences.GetInt(settingKey, defaultValue);

        public void SetLongValue(string settingKey, long value) => Preferences.Edit().PutLong(settingKey, value).Apply();

        public long GetLongValue(string settingKey) => Preferences.GetLong(settingKey, 0L);

        /// <summary>
        /// Null removes the stored credentials.
        /// </summary>
        public void SetCredentials(NetworkCredential credential)
        {
            var editor = Preferences.Edit();
            // Null removes all three keys together, so GetCredentials then returns null.
            if (credential == null)
            {
                editor.Remove(UserNameKey).Remove(PasswordKey).Remove(DomainKey).Apply();
                return;
            }

            // A null Domain or Password is stored as null; only the user name key decides later
            // whether credentials exist.
            editor.PutString(UserNameKey, credential.UserName).PutString(PasswordKey, credential.Password).PutString(DomainKey, credential.Domain).Apply();
        }

        public NetworkCredential GetCredentials()
        {
            var preferences = Preferences;
            // Only the user name is checked; a missing password or domain comes back as null
            // inside the credential.
            if (!preferences.Contains(UserNameKey))
            {
                return null;
            }

            return new NetworkCredential(preferences.GetString(UserNameKey, null), preferences.GetString(PasswordKey, null), preferences.GetString(DomainKey, null));
        }

        public void SetObject<T>(string settingKey, T value) => SetStringValue(settingKey, JsonConvert.SerializeObject(value));

        public T GetObject<T>(string settingKey)
        {
            var json = GetStringValue(settingKey);
            // A missing key gives default(T). A stored JSON "null" also deserializes to
            // default(T).
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        public void SetPushIdentifier(string settingKey, object value) => SetObject(settingKey, value);

        /// <summary>
        /// When deserializing to object, Newtonsoft returns a JObject for a JSON object, or a
        /// primitive for a plain value, not the type that was stored.
        /// </summary>
        public object GetPushIdentifier(string settingKey) => GetObject<object>(settingKey);

        /// <summary>
        /// Removes every key in the file, including stored credentials and the default mail client.
        /// </summary>
        public void Clear() => Preferences.Edit().Clear().Apply();
    }
}
