/*
 * Contract for the app-wide settings and state that the core app reads from the app that hosts it.
 * It provides the main page and home view-model types, the current user, analytics and EULA values
 * for each platform, push hub values, the menu and editable menu, what's-new entries, theme
 * resources, and many flags that show or hide features. A few members can be set, such as Version,
 * ServerVersion, HomeViewModel, the PIN flags, EditableMenu and MenuType, so other code can change
 * them at runtime; the rest are fixed by the implementation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Interfaces
{
    public interface ICoreApplicationInfo
    {
        /// <summary>
        /// A page type rather than an instance, so the caller decides when to create it.
        /// </summary>
        Type MainPage { get; }

        CalvetroUser CurrentUser { get; }

        string OpenInIntroText { get; }

        string AndroidAnalyticsProperty { get; }

        string iOSAnalyticsProperty { get; }

        string UWPAnalyticsProperty { get; }

        string AndroidEULAFilename { get; }

        string iOSEULAFilename { get; }

        string UWPEULAFilename { get; }

        string ApplicationGlyph { get; }

        string AppIdentifier { get; }

        string AppDisplayName { get; }

        string Version { get; set; }

        /// <summary>
        /// The server version is a double, the same type as ICalvetroEntity.MinimumServerVersion.
        /// </summary>
        double ServerVersion { get; set; }

        Type HomeViewModel { get; set; }

        string MapToken { get; }

        /// <summary>
        /// Menu is read-only, while EditableMenu can be replaced; BuildMenu builds the menu
        /// entries.
        /// </summary>
        List<IMenuItem> Menu { get; }

        List<IMenuItem> EditableMenu { get; set; }

        List<WhatsNewDetail> WhatsNew { get; }

        /// <summary>
        /// IsPinUnlocked and IsPinEnforced can be set, so the PIN flow can change them while the
        /// app runs.
        /// </summary>
        bool IsPinUnlocked { get; set; }

        bool IsPinEnforced { get; set; }

        string PushHubPath { get; }

        string PushHubAccessKey { get; }

        void BuildMenu();

        Task ResetData();

        /// <summary>
        /// Returns the resources for the given ThemeHelper theme.
        /// </summary>
        ResourceDictionary GetCustomTheme(ThemeHelper.Theme theme);

        bool UseHardwareScanner { get; }

        bool IsEditMenuVisible { get; }

        bool ShowNotificationCenterInMenu { get; }

        bool IsMailAppSelectionVisible { get; }

        bool IsPrivacyStatementVisible { get; }

        bool IsAboutVisibleInSettings { get; }

        bool IsVersionHistoryVisibleInSettings { get; }

        bool ShowChevronsInMenu { get; }

        bool MenuIconsOriginalColor { get; }

        bool IsThemeSettinsVisible { get; }

        bool UseFullscreenLoadingIndicator { get; }

        bool UseTips { get; }

        bool MakeSafeInsetsVisible { get; }

        bool HideNotificationsStateLabelInSettings { get; }

        /// <summary>
        /// MenuType can be changed at runtime; DefaultMenuType is read-only.
        /// </summary>
        MenuType MenuType { get; set; }

        MenuType DefaultMenuType { get; }

        ThemeHelper.Theme DefaultTheme { get; }

        string CustomMenuSubDescription { get; }

        bool ShowConnectionNotifications { get; }

        bool IgnoreConnectionOfflineErrors { get; }
    }
}
