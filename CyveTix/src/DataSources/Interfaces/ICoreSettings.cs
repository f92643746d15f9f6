/*
 * App settings contract. It has plain properties for per-device and experimental values,
 * Task-based get and set pairs for the PIN code and the access and refresh token values, and menu
 * settings stored by identifier. It also exposes credentials, the server URL and the menu type.
 * Only the PIN and token accessors are asynchronous; every other value is a synchronous property.
 */
using CyveTix.Helpers;
using CyveTix.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CyveTix.DataSources.Interfaces;

public interface ICoreSettings
{
    #region Settings per device

    bool FirstRunShown { get; set; }

    string LastSeenWhatsNewVersion { get; set; }

    bool NotificationsEnabled { get; set; }

    int LastUsedDatabaseVersion { get; set; }

    int StartupsForKeepInMemoryWarning { get; set; }

    /// <summary>
    /// Nullable, so an unset value stays distinct from any real date.
    /// </summary>
    DateTime? LastStartupDate { get; set; }

    string AuthenticationScheme { get; set; }

    int SelectedTheme { get; set; }

    string StartupView { get; set; }

    /// <summary>
    /// Typed as object, so readers must know and cast the stored type.
    /// </summary>
    object PushIdentifier { get; set; }

    bool TimeZoneCheckShown { get; set; }

    List<string> TipsRead { get; set; }

    #endregion Settings per device

    #region experimental

    bool HasUnreadNotifications { get; set; }

    #endregion experimental

    /// <summary>
    /// Menu settings are stored and read by a string identifier through this pair.
    /// </summary>
    MenuSetting GetMenuInfo(string menuIdentifier);

    void SetMenuInfo(string menuIdentifier, MenuSetting menu);

    void Clear();

    Task<string> GetPINCode();

    Task SetPINCode(string pinCode);

    Task<string> GetRefreshToken();

    Task SetRefreshToken(string token);

    Task<string> GetAccessToken();

    Task SetAccessToken(string token);

    /// <summary>
    /// The expiry is stored as a string here, while ISynergyConnection exposes AccessTokenExpiresOn
    /// as a DateTime, so any value moved between them must be converted.
    /// </summary>
    Task<string> GetAccessTokenExpiresOn();

    Task SetAccessTokenExpiresOn(string expiresOn);

    NetworkCredential Credentials { get; set; }

    string ServerUrl { get; set; }
    bool HidePaymentAfterApproval { get; set; }
    MenuType MenuType { get; set; }
    string LastUsedMenuGroup { get; set; }
}
