/*
 * Declares the settings the app stores and reads: credentials and sign-in configuration, the
 * server address, list sorting, PIN, notification and startup tracking, and the cached user info,
 * server info and server settings. Apart from Clear, every member is a get/set property.
 */
using System;
using System.Net;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;

namespace CyveTix.DataSources.Interfaces
{
    /// <summary>
    /// The interface used for settings related functionality, there is platform specific code in it.
    /// It carries the per-device settings of ICoreSettings too.
    /// </summary>
    public interface ISettingsDataSource : ICoreSettings
    {
        #region Settings collection

        NetworkCredential Credentials { get; set; }

        bool IsAuthZero { get; set; }

        bool IsWaad { get; set; }

        string Authority { get; set; }

        string ClientId { get; set; }

        string WaadResource { get; set; }

        string RedirectUri { get; set; }

        string SynergyAddress { get; set; }

        bool UseDemo { get; set; }

        bool FirstRunShown { get; set; }

        string LastSeenWhatsNewVersion { get; set; }

        bool AllowSelfSignedCertificates { get; set; }

        SortingOption RequestListSortingOption { get; set; }

        SortingOption ActivityListSortingOption { get; set; }

        string PINCode { get; set; }

        bool NotificationsEnabled { get; set; }

        int LastUsedDatabaseVersion { get; set; }

        int StartupsForKeepInMemoryWarning { get; set; }

        /// <summary>
        /// Nullable, so null stands for a startup date that was never recorded.
        /// </summary>
        DateTime? LastStartupDate { get; set; }

        string AuthenticationScheme { get; set; }

        /// <summary>
        /// UserInfo and ServerInfo here are model types, not the UserInfoData and ServerInfoData
        /// transfer shapes.
        /// </summary>
        UserInfo UserInfo { get; set; }

        ServerInfo ServerInfo { get; set; }

        SynergySettingsCollection SynergySettings { get; set; }

        string StartupView { get; set; }

        /// <summary>
        /// Typed as object, so readers must cast it to whatever type the implementation stores.
        /// </summary>
        object PushIdentifier { get; set; }
        #endregion

        bool TimeZoneCheckShown { get; set; }

        bool HasUnreadNotifications { get; set; }

        bool ShowAllAccountsInNearBy { get; set; }

        /// <summary>
        /// Resets the stored settings; the interface does not say which members keep their values.
        /// </summary>
        void Clear();
    }
}
