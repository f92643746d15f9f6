/*
 * Maps each app setting to a fixed string key in the injected ISettings provider, and most getters
 * turn a missing string into an empty string. The PIN and token methods are async and first call
 * SecureStorage, then fall back to the provider inside catch blocks, so a SecureStorage failure
 * never reaches callers of those methods. GetPINCode also copies a plain-stored PIN into
 * SecureStorage through SetPINCode. Clear wipes both stores, and menu settings are saved as
 * objects under keys the caller picks.
 */
using System.Net;
using CyveTix.DataSources.Interfaces;
using System;
using Xamarin.Essentials;
using CyveTix.Models;
using CyveTix.Helpers;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace CyveTix.DataSources
{
  /// <summary>
  /// App preferences are held in the ISettings provider. The PIN and login tokens go to
  /// SecureStorage, with the plain provider used when SecureStorage throws.
  /// </summary>
  public class CoreSettings : ICoreSettings
  {
    /// <summary>
    /// Protected, like StartupViewKeyName, so derived classes can read and write the same store
    /// under the same keys.
    /// </summary>
    protected readonly ISettings Provider;

    public CoreSettings(ISettings provider)
    {
      this.Provider = provider;
    }

    /// <summary>
    /// Credentials have no key here; how they are stored is left entirely to the provider.
    /// </summary>
    public NetworkCredential Credentials
    {
      get { return this.Provider.GetCredentials(); }
      set { this.Provider.SetCredentials(value); }
    }

    #region key names
    /// <summary>
    /// These strings are the keys under which values are already saved, so changing one makes the
    /// matching property read as unset.
    /// </summary>
    const string RefreshTokenSettingKeyName = "RefreshTokenSetting";
    const string AccessTokenSettingKeyName = "AccessTokenSetting";
    const string AccessTokenExpirySettingKeyName = "AccessTokenExpirySetting";
    const string FirstRunSettingKeyName = "FirstRunSetting";
    const string SelectedThemeKeyName = "SelectedTheme";
    const string PinCodeSettingKeyName = "PinCodeSetting";
    const string NotificationsEnabledKeyName = "NotificationsEnabled";
    /// <summary>
    /// The stored key name uses a different case ("DataBase") from the constant; keep it as it is,
    /// or values already saved under that key will no longer be found.
    /// </summary>
    const string LastUsedDatabaseVersionKeyName = "LastUsedDataBaseVersion";
    const string WhatsNewSettingKeyName = "WhatsNewShown";
    const string LastStartupDateKeyName = "LastStartupDate";
    const string AuthenticationSchemeKeyName = "AuthenticationScheme";
    const string ServerUrlSettingKeyName = "ServerUrl";
    const string MenuTypeKeyName = "MenuType";
    const string LastUsedMenuGroupKeyName = "LastUsedMenuGroup";
    /// <summary>
    /// Protected so a derived class can read or write the startup view directly through Provider.
    /// </summary>
    protected const string StartupViewKeyName = "StartupView";
    const string PushIdentifierKeyName = "PushIdentifier";
    const string TimeZoneCheckShownKeyName = "TimeZoneCheckShown";
    const string HasUnreadNotificationsKeyName = "HasUnreadNotifications";
    const string StartupsForKeepInMemoryWarningKeyName = "StartupsForKeepInMemoryWarning";
    const string TipsReadSettingsName = "TipsRead";
    const string HidePaymentAfterApprovalName = "HidePaymentAfterApproval";
    #endregion

    //----------------------------------------------------------------------------------------------------
    public string ServerUrl
    {
      // A missing or null value reads as an empty string, so callers never get null from this
      // property.
      get { return this.Provider.GetStringValue(ServerUrlSettingKeyName) ?? string.Empty; }
      set { this.Provider.SetStringValue(ServerUrlSettingKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public bool HasUnreadNotifications
    {
      get { return this.Provider.GetBoolValue(HasUnreadNotificationsKeyName); }
      set { this.Provider.SetBoolValue(HasUnreadNotificationsKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public bool HidePaymentAfterApproval
    {
      get { return this.Provider.GetBoolValue(HidePaymentAfterApprovalName); }
      set { this.Provider.SetBoolValue(HidePaymentAfterApprovalName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public string LastSeenWhatsNewVersion
    {
      get { return this.Provider.GetStringValue(WhatsNewSettingKeyName) ?? string.Empty; }
      set { this.Provider.SetStringValue(WhatsNewSettingKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public int SelectedTheme
    {
      get { return this.Provider.GetIntValue(SelectedThemeKeyName); }
      set { this.Provider.SetIntValue(SelectedThemeKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public bool NotificationsEnabled
    {
      get { return this.Provider.GetBoolValue(NotificationsEnabledKeyName); }
      set { this.Provider.SetBoolValue(NotificationsEnabledKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public bool FirstRunShown
    {
      get { return this.Provider.GetBoolValue(FirstRunSettingKeyName); }
      set { this.Provider.SetBoolValue(FirstRunSettingKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public int StartupsForKeepInMemoryWarning
    {
      get { return this.Provider.GetIntValue(StartupsForKeepInMemoryWarningKeyName); }
      set { this.Provider.SetIntValue(StartupsForKeepInMemoryWarningKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public int LastUsedDatabaseVersion
    {
      get { return this.Provider.GetIntValue(LastUsedDatabaseVersionKeyName); }
      set { this.Provider.SetIntValue(LastUsedDatabaseVersionKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public DateTime? LastStartupDate
    {
      // Stored as a Windows file time; 0 means no value.
      get
      {
        // The catch turns a stored value that DateTime.FromFileTime rejects, such as a negative
        // number, into null instead of an exception.
        long fileTime = this.Provider.GetLongValue(LastStartupDateKeyName);
        try
        {
          return fileTime != 0 ? DateTime.FromFileTime(fileTime) : default(DateTime?);
        }
        catch (Exception)
        {
          return default(DateTime?);
        }
      }
      set
      {
        // Null is saved as 0, so a date whose file time is exactly 0 (the start of 1601 UTC) also
        // reads back as null. A date before that makes ToFileTime throw, and the setter lets that
        // exception through.
        var time = value.HasValue ? value.Value.ToFileTime() : 0;
        this.Provider.SetLongValue(LastStartupDateKeyName, time);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public string AuthenticationScheme
    {
      get { return this.Provider.GetStringValue(AuthenticationSchemeKeyName) ?? string.Empty; }
      set { this.Provider.SetStringValue(AuthenticationSchemeKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public string StartupView
    {
      get { return this.Provider.GetStringValue(StartupViewKeyName) ?? string.Empty; }
      set { this.Provider.SetStringValue(StartupViewKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public object PushIdentifier
    {
      // The push identifier is typed as object, and the provider's own push methods decide how it
      // is stored.
      get { return this.Provider.GetPushIdentifier(PushIdentifierKeyName); }
      set { this.Provider.SetPushIdentifier(PushIdentifierKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public bool TimeZoneCheckShown
    {
      get { return this.Provider.GetBoolValue(TimeZoneCheckShownKeyName); }
      set { this.Provider.SetBoolValue(TimeZoneCheckShownKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public List<string> TipsRead
    {
      // When nothing is stored, a new empty list is returned without being saved, so items added
      // to it are kept only if the list is assigned back through the setter.
      get { return this.Provider.GetObject<List<string>>(TipsReadSettingsName) ?? new List<string>(); }
      set { this.Provider.SetObject(TipsReadSettingsName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public MenuType MenuType
    {
      // An absent key reads as 0, which maps to the MenuType member with value 0.
      get { return (MenuType)this.Provider.GetIntValue(MenuTypeKeyName, 0); }
      // The enum is stored as its integer value, so renumbering MenuType members changes how saved
      // values are read.
      set { this.Provider.SetIntValue(MenuTypeKeyName, (int)value); }
    }

    //----------------------------------------------------------------------------------------------------
    public string LastUsedMenuGroup
    {
      // Unlike the other string properties, there is no null fallback here, so a missing value
      // comes back as null.
      get { return this.Provider.GetStringValue(LastUsedMenuGroupKeyName); }
      set { this.Provider.SetStringValue(LastUsedMenuGroupKeyName, value); }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task<string> GetPINCode()
    {
      try
      {
        // A value still kept only in plain settings is copied into SecureStorage the first time it
        // is read here.
        var token = await SecureStorage.GetAsync(PinCodeSettingKeyName);

        // A blank secure value is the signal to look in plain settings and copy what is found
        // there.
        if (string.IsNullOrWhiteSpace(token))
        {
          // A PIN found here is written to SecureStorage by SetPINCode, but the plain copy stays
          // in place. An empty result goes through SetPINCode's blank branch, which removes the
          // secure entry.
          token = this.Provider.GetStringValue(PinCodeSettingKeyName) ?? string.Empty;
          await SetPINCode(token);
          return token;
        }

        return token;
      }
      catch (Exception)
      {
        // If SecureStorage throws, the plain value is returned with no empty-string fallback, so
        // this path can return null.
        return this.Provider.GetStringValue(PinCodeSettingKeyName);
      }

    }

    //----------------------------------------------------------------------------------------------------
    public async Task SetPINCode(string pinCode)
    {
      try
      {
        // A blank PIN removes the secure entry and blanks any plain value.
        if (string.IsNullOrWhiteSpace(pinCode))
        {
          this.Provider.SetStringValue(PinCodeSettingKeyName, string.Empty);
          // The plain value is blanked before the secure entry is removed, so if Remove throws,
          // the catch then writes the blank PIN to plain settings.
          SecureStorage.Remove(PinCodeSettingKeyName);
          return;
        }

        // Only SecureStorage is written on success, so an older plain value from an earlier
        // fallback is left behind.
        await SecureStorage.SetAsync(PinCodeSettingKeyName, pinCode);
      }
      catch (Exception)
      {
        // In the exceptional case the encrypting is not available we save a non-encrypted value
        this.Provider.SetStringValue(PinCodeSettingKeyName, pinCode);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task<string> GetRefreshToken()
    {
      try
      {
        // Lookup order is SecureStorage, then the plain value under the same key, then the older
        // "RefreshToken" key. Unlike the PIN, a value found in plain settings is not copied into
        // SecureStorage.
        var refreshToken = await SecureStorage.GetAsync(RefreshTokenSettingKeyName);
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
          refreshToken = this.Provider.GetStringValue(RefreshTokenSettingKeyName) ?? string.Empty;
        }
        // Falls back to the "RefreshToken" key for values saved under that name.
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
          refreshToken = this.Provider.GetStringValue("RefreshToken") ?? string.Empty;
        }
        return refreshToken;
      }
      catch (Exception)
      {
        // This path reads only the current plain key and skips the "RefreshToken" fallback, and it
        // can return null.
        return this.Provider.GetStringValue(RefreshTokenSettingKeyName);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task SetRefreshToken(string token)
    {
      // This stores the value without checking it. Whether SecureStorage accepts a null here is
      // decided by that library.
      try
      {
        await SecureStorage.SetAsync(RefreshTokenSettingKeyName, token);
      }
      catch (Exception)
      {
        // In the exceptional case the encrypting is not available we save a non-encrypted value
        this.Provider.SetStringValue(RefreshTokenSettingKeyName, token);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task<string> GetAccessToken()
    {
      try
      {
        // A missing secure value is returned as it is, and the provider is read only when
        // SecureStorage throws.
        var accessToken = await SecureStorage.GetAsync(AccessTokenSettingKeyName);
        return accessToken;
      }
      catch (Exception)
      {
        return this.Provider.GetStringValue(AccessTokenSettingKeyName);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task SetAccessToken(string token)
    {
      try
      {
        await SecureStorage.SetAsync(AccessTokenSettingKeyName, token);
      }
      catch (Exception)
      {
        // In the exceptional case the encrypting is not available we save a non-encrypted value
        this.Provider.SetStringValue(AccessTokenSettingKeyName, token);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task<string> GetAccessTokenExpiresOn()
    {
      try
      {
        // The expiry is kept as a string, and callers of this class decide its format and how it
        // is parsed.
        var accessTokenExpiresOn = await SecureStorage.GetAsync(AccessTokenExpirySettingKeyName);
        return accessTokenExpiresOn;
      }
      catch (Exception)
      {
        return this.Provider.GetStringValue(AccessTokenExpirySettingKeyName);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public async Task SetAccessTokenExpiresOn(string token)
    {
      try
      {
        await SecureStorage.SetAsync(AccessTokenExpirySettingKeyName, token);
      }
      catch (Exception)
      {
        // In the exceptional case the encrypting is not available we save a non-encrypted value
        this.Provider.SetStringValue(AccessTokenExpirySettingKeyName, token);
      }
    }

    //----------------------------------------------------------------------------------------------------
    public void Clear()
    {
      // The provider is cleared first; neither call is wrapped, so if Provider.Clear throws,
      // SecureStorage is left untouched.
      this.Provider.Clear();
      SecureStorage.RemoveAll();
    }

    //----------------------------------------------------------------------------------------------------
    public MenuSetting GetMenuInfo(string menuIdentifier)
    {
      // Menu settings use the caller's identifier as the key, so an identifier equal to one of the
      // fixed key names above reads that setting's entry instead.
      return this.Provider.GetObject<MenuSetting>(menuIdentifier);
    }

    //----------------------------------------------------------------------------------------------------
    public void SetMenuInfo(string menuIdentifier, MenuSetting menu)
    {
      // The same shared key space applies here, so such an identifier would overwrite the fixed
      // setting with this object.
      this.Provider.SetObject(menuIdentifier, menu);
    }
  }
}
