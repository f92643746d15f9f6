/*
 * Extends the core application info with what the app needs at startup and for its menu: demo
 * credentials, a minimum server version, the settings to fetch per module with their types, and
 * the cached user and server info. EnsureData and SynergySettingsRetrieved are async steps, and
 * the menu flags and template menu decide which items show.
 */
using CyveTix.Models;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Helpers.Collections;
using CyveTix.Synergy.Helpers;
using CyveTix.Synergy.Models;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Interfaces
{
    public interface IApplicationInfo : CyveTix.App.Interfaces.ICoreApplicationInfo
    {
        NetworkCredential DemoCredentials { get; }
        double MinimumVersion { get; }
        /// <summary>
        /// The outer key is a module name and the inner map is setting name to type, the same shape
        /// as the module and settings arguments of ISystemInfoRepository.GetSynergySettings.
        /// </summary>
        Dictionary<string, Dictionary<string, System.Type>> SynergySettingsToRetrieve { get; }
        SynergySettingsCollection SynergySettings { get; set; }
        bool AllowOfflineStartup { get; }

        Task<SwitchResult> AllowSwitchEnvironment();

        UserInfo UserInfo { get; set; }
        ServerInfo ServerInfo { get; set; }
        Task EnsureData();
        bool AllowChat { get; }
        bool UseBadge { get; }
        bool UseAdminMenuRights { get; }
        // Sets the commander menu override which is compiled in from the current logged in employee's hidden menu
        void ApplyAdminMenuRights();
        bool ForceMenu { get; }
        bool LockMenu { get; }
        List<MenuItemIdentifier> TemplateMenu { get; }
        Task SynergySettingsRetrieved();
        void FirstStartupAction(INavigationService navigationService, IApplicationInfo applicationInfo);
        bool FirstStartup { get; set; }
    }
}
