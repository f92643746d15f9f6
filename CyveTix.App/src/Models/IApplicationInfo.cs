/*
 * Describes one application to the rest of the program: its main page and home view model types,
 * identity and version data, push and map settings, the menu, settings to fetch and store, and the
 * current user and server. Most members are read-only; the settable ones, such as Version,
 * HomeViewModel, SynergySettings, IsPinUnlocked, UserInfo and ServerInfo, are the ones an
 * implementation lets callers replace.
 */
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveTix.App.Models
{
    public interface IApplicationInfo
    {
        Type MainPage { get; }
        string AnalyticsProperty { get; }

        string ApplicationGlyph { get; }
        string AppIdentifier { get; }
        string AppDisplayName { get; }
        string Version { get; set; }

        Type HomeViewModel { get; set; }

        string MapToken { get; }

        string PushHubPath { get; }
        string PushHubAccessKey { get; }

        List<IMenuItem> Menu { get; }

        double MinimumVersion { get; }

        /// <summary>
        /// Two levels of string keys lead to a Type at each leaf.
        /// </summary>
        Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve { get; }
        SynergySettingsCollection SynergySettings { get; set; }

        List<Version> VersionHistory { get; }

        bool IsPinUnlocked { get; set; }
        bool AllowOfflineStartup { get; }

        Task<SwitchResult> AllowSwitchEnvironment();

        UserInfo UserInfo { get; set; }
        ServerInfo ServerInfo { get; set; }

        void BuildMenu();

        void ResetData();
    }
}
