/*
 * Exposes app settings as typed properties, each one read and written through the ISettings
 * provider under a fixed string key. Strings read back as empty when unset. Enums are stored as
 * their int, the startup date as a file-time long with 0 meaning none, and complex objects through
 * the provider's object methods. The key strings are the stored names, so changing one makes
 * existing installs read that setting as unset.
 */
using System;
using System.Net;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;

namespace CyveTix.DataSources
{
    /// <summary>
    /// The provider goes to the CoreSettings base and is also kept in this class's own field for
    /// its properties.
    /// </summary>
    public class SettingsDataSource : CoreSettings, ISettingsDataSource
    {
        public bool HasUnreadNotifications
        {
            get { return _provider.GetBoolValue(HasUnreadNotificationsKeyName); }
            set { _provider.SetBoolValue(HasUnreadNotificationsKeyName, value); }
        }

        #region Authentication

        /// <summary>
        /// Like every string property here, null from the provider becomes string.Empty, so "never
        /// set" and "set to empty" or null read back the same.
        /// </summary>
        public string WaadResource
        {
            get { return _provider.GetStringValue(WaadResourceSettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(WaadResourceSettingKeyName, value); }
        }

        public string RedirectUri
        {
            get { return _provider.GetStringValue(RedirectUriSettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(RedirectUriSettingKeyName, value); }
        }

        public string ClientId
        {
            get { return _provider.GetStringValue(ClientIDSettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(ClientIDSettingKeyName, value); }
        }

        public string Authority
        {
            get { return _provider.GetStringValue(AuthoritySettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(AuthoritySettingKeyName, value); }
        }

        /// <summary>
        /// Bool and int properties return whatever the provider gives for the key, including for a
        /// key that was never written.
        /// </summary>
        public bool IsAuthZero
        {
            get { return _provider.GetBoolValue(IsAuthZeroSettingKeyName); }
            set { _provider.SetBoolValue(IsAuthZeroSettingKeyName, value); }
        }
        public bool IsWaad
        {
            get { return _provider.GetBoolValue(IsWaadSettingKeyName); }
            set { _provider.SetBoolValue(IsWaadSettingKeyName, value); }
        }

        /// <summary>
        /// Credentials go through dedicated provider methods rather than a key in this class.
        /// </summary>
        public NetworkCredential Credentials
        {
            get { return _provider.GetCredentials(); }
            set { _provider.SetCredentials(value); }
        }

        #endregion

        public string SynergyAddress
        {
            get { return _provider.GetStringValue(SynergyAddressSettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(SynergyAddressSettingKeyName, value); }
        }

        public bool UseDemo
        {
            get { return _provider.GetBoolValue(UseDemoSettingKeyName); }
            set { _provider.SetBoolValue(UseDemoSettingKeyName, value); }
        }

        public string LastSeenWhatsNewVersion
        {
            get { return _provider.GetStringValue(WhatsNewSettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(WhatsNewSettingKeyName, value); }
        }

        public string PINCode
        {
            get { return _provider.GetStringValue(PinCodeSettingKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(PinCodeSettingKeyName, value); }
        }

        public bool NotificationsEnabled
        {
            get { return _provider.GetBoolValue(NotificationsEnabledKeyName); }
            set { _provider.SetBoolValue(NotificationsEnabledKeyName, value); }
        }

        public bool FirstRunShown
        {
            get { return _provider.GetBoolValue(FirstRunSettingKeyName); }
            set { _provider.SetBoolValue(FirstRunSettingKeyName, value); }
        }
        
        public int StartupsForKeepInMemoryWarning
        {
            get { return _provider.GetIntValue(StartupsForKeepInMemoryWarningKeyName); }
            set { _provider.SetIntValue(StartupsForKeepInMemoryWarningKeyName, value); }
        }

        public bool AllowSelfSignedCertificates
        {
            get { return _provider.GetBoolValue(AllowSelfSignedSettingKeyName); }
            set { _provider.SetBoolValue(AllowSelfSignedSettingKeyName, value); }
        }

        /// <summary>
        /// Stored as the enum's underlying int; reading casts the stored int back without checking
        /// that it names a defined member.
        /// </summary>
        public SortingOption RequestListSortingOption
        {
            get { return (SortingOption)_provider.GetIntValue(RequestListSortingPreferenceSettingName); }
            set { _provider.SetIntValue(RequestListSortingPreferenceSettingName, (int)value); }
        }

        public SortingOption ActivityListSortingOption
        {
            get { return (SortingOption)_provider.GetIntValue(RequestListSortingPreferenceSettingName); }
            set { _provider.SetIntValue(RequestListSortingPreferenceSettingName, (int)value); }
        }

        public int LastUsedDatabaseVersion
        {
            get { return _provider.GetIntValue(LastUsedDatabaseVersionKeyName); }
            set { _provider.SetIntValue(LastUsedDatabaseVersionKeyName, value); }
        }

        /// <summary>
        /// 0 means no date. FromFileTime converts the stored UTC file time to local time, and an
        /// out-of-range long makes it throw, which is caught and read as null.
        /// </summary>
        public DateTime? LastStartupDate
        {
            get
            {
                var fileTime = _provider.GetLongValue(LastStartupDateKeyName);

                try
                {
                    return (fileTime != 0) ? DateTime.FromFileTime(fileTime) : (DateTime?)null;
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            set
            {
                // Null writes 0. ToFileTime converts local time to UTC, so the getter returns the
                // same instant, and a date before the file-time epoch makes ToFileTime throw here.
                var fileTime = (value.HasValue) ? value.Value.ToFileTime() : 0;
                _provider.SetLongValue(LastStartupDateKeyName, fileTime);
            }
        }

        public string AuthenticationScheme
        {
            get { return _provider.GetStringValue(AuthenticationSchemeKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(AuthenticationSchemeKeyName, value); }
        }

        public string StartupView
        {
            get { return _provider.GetStringValue(StartupViewKeyName) ?? string.Empty; }
            set { _provider.SetStringValue(StartupViewKeyName, value); }
        }

        /// <summary>
        /// Kept as an untyped object and passed to dedicated provider methods under this key.
        /// </summary>
        public object PushIdentifier
        {
            get { return _provider.GetPushIdentifier(PushIdentifierKeyName); }
            set { _provider.SetPushIdentifier(PushIdentifierKeyName, value); }
        }

        /// <summary>
        /// Object settings go through GetObject&lt;T&gt; and SetObject, and how they are serialised
        /// is left to the provider.
        /// </summary>
        public UserInfo UserInfo
        {
            get { return _provider.GetObject<UserInfo>(UserInfoKeyName); }
            set { _provider.SetObject(UserInfoKeyName, value); }
        }

        public ServerInfo ServerInfo
        {
            get { return _provider.GetObject<ServerInfo>(ServerInfoKeyName); }
            set { _provider.SetObject(ServerInfoKeyName, value); }
        }

        public Helpers.Collections.SynergySettingsCollection SynergySettings
        {
            get { return _provider.GetObject<SynergySettingsCollection>(SynergySettingsKeyName); }
            set { _provider.SetObject(SynergySettingsKeyName, value); }
        }

        public bool ShowAllAccountsInNearBy
        {
            get { return _provider.GetBoolValue(ShowAllAccountsInNearByKeyName); }
            set { _provider.SetBoolValue(ShowAllAccountsInNearByKeyName, value); }
        }

        public bool TimeZoneCheckShown
        {
            get { return _provider.GetBoolValue(TimeZoneCheckShownKeyName); }
            set { _provider.SetBoolValue(TimeZoneCheckShownKeyName, value); }
        }

        public SettingsDataSource(ISettings provider) : base(provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Delegates to the provider; this class does not track which keys it has written.
        /// </summary>
        public void Clear()
        {
            _provider.Clear();
        }

        private readonly ISettings _provider;

        /// <summary>
        /// These strings are the persisted key names; each property reads only the key it names.
        /// </summary>
        private const string IsWaadSettingKeyName = "IsWaadSetting";
        private const string WaadResourceSettingKeyName = "WaadResourceSetting";
        private const string ClientIDSettingKeyName = "ClientIDSetting";
        private const string AuthoritySettingKeyName = "AuthoritySetting";
        private const string RedirectUriSettingKeyName = "RedirectUriSetting";
        private const string IsAuthZeroSettingKeyName = "IsAuthZeroSetting";

        private const string SynergyAddressSettingKeyName = "SynergyAddressSetting";

        private const string FirstRunSettingKeyName = "FirstRunSetting";

        private const string UseDemoSettingKeyName = "UseDemoSetting";

        private const string AllowSelfSignedSettingKeyName = "AllowSelfSignedSetting";

        private const string RequestListSortingPreferenceSettingName = "RequestListSortingPreferenceSetting";

        private const string PinCodeSettingKeyName = "PinCodeSetting";

        private const string NotificationsEnabledKeyName = "NotificationsEnabled";

        /// <summary>
        /// The key spells "DataBase" with a capital B, unlike the property name, and reads depend
        /// on that exact spelling.
        /// </summary>
        private const string LastUsedDatabaseVersionKeyName = "LastUsedDataBaseVersion";

        /// <summary>
        /// The key name "WhatsNewShown" differs from the property name; existing installs depend on
        /// this calvetro string.
        /// </summary>
        private const string WhatsNewSettingKeyName = "WhatsNewShown";

        private const string LastStartupDateKeyName = "LastStartupDate";

        private const string UserInfoKeyName = "UserInfo";
        private const string ServerInfoKeyName = "ServerInfo";

        private const string AuthenticationSchemeKeyName = "AuthenticationScheme";

        private const string SynergySettingsKeyName = "SynergySettings";

        private const string StartupViewKeyName = "StartupView";

        private const string PushIdentifierKeyName = "PushIdentifier";

        private const string TimeZoneCheckShownKeyName = "TimeZoneCheckShown";

        private const string ShowAllAccountsInNearByKeyName = "ShowAllAccountsInNearBy";

        private const string HasUnreadNotificationsKeyName = "HasUnreadNotifications";
        
        private const string StartupsForKeepInMemoryWarningKeyName = "StartupsForKeepInMemoryWarning";
    }
}
