/*
 * Abstract base for per-app configuration. Subclasses supply identity, version limits, the
 * settings to fetch and the menu. This class loads the version history from an embedded JSON
 * resource during construction and unregisters push notifications in ResetData. The push hub
 * values default to empty, so ResetData does nothing unless a subclass overrides both.
 * AllowSwitchEnvironment allows every switch unless it is overridden.
 */
using CyveTix.App.Interfaces;
using CyveTix.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DryIoc;
using Newtonsoft.Json;
using CyveTix.Helpers.Collections;
using CyveTix.App.Views;
using CyveTix.App;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.Models
{
    public abstract class ApplicationInfo : IApplicationInfo
    {
        public abstract string AppIdentifier { get; }
        public abstract string AppDisplayName { get; }
        public abstract double MinimumVersion { get; }
        public virtual string MapToken => string.Empty;
        public virtual string PushHubPath => string.Empty;
        public virtual string PushHubAccessKey => string.Empty;
        public abstract string AnalyticsProperty { get; }
        public abstract string ApplicationGlyph { get; }

        public string Version { get; set; }
        public List<Version> VersionHistory { get; set; }
        public bool IsPinUnlocked { get; set; }
        public abstract Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve { get; }
        public abstract List<IMenuItem> Menu { get; protected set; }
        public abstract void BuildMenu();
        public SynergySettingsCollection SynergySettings { get; set; }
        public Type HomeViewModel { get; set; }
        public Type MainPage => typeof(PageView);
        public virtual void ResetData()
        {
            // try to unregister the push registration
            if (!string.IsNullOrWhiteSpace(this.PushHubPath) && !string.IsNullOrEmpty(this.PushHubAccessKey))
            {
                // Resolved only after both push values are present, so apps without push never
                // touch the container here.
                var pushUnregistrator = IoC.Container.Resolve<IPushUnregistrator>();
                if (pushUnregistrator != null)
                {
                    var settingsDataSource = IoC.Container.Resolve<ISettingsDataSource>();
                    // Unregistration is skipped when the settings source is missing or no push
                    // identifier has been stored.
                    if (settingsDataSource != null && settingsDataSource.PushIdentifier != null)
                    {
                        pushUnregistrator.UnregisterAll(settingsDataSource.PushIdentifier, this.PushHubPath, this.PushHubAccessKey);
                    }
                }
            }
        }

        public UserInfo UserInfo { get; set; }
        public ServerInfo ServerInfo { get; set; }

        public virtual bool AllowOfflineStartup => false;

        /// <summary>
        /// The base constructor reads the abstract AppIdentifier, so subclass implementations of it
        /// must not depend on fields set in their own constructor.
        /// </summary>
        protected ApplicationInfo()
        {
            this.InitVersionHistory();
        }

        private void InitVersionHistory()
        {
            string text;
            // The resource name is built from AppIdentifier: for example, "App" reads
            // "App.VersionHistory.json". GetType returns the runtime subclass, so the resource is
            // looked up in the subclass's assembly.
            using (var reader = new StreamReader(this.GetType().GetAssembly().GetManifestResourceStream($"{this.AppIdentifier}.VersionHistory.json"), Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            List<Version> deserialized = JsonConvert.DeserializeObject<List<Version>>(text);
            this.VersionHistory = deserialized;
        }

        public virtual Task<SwitchResult> AllowSwitchEnvironment()
        {
            return Task.FromResult(new SwitchResult() { Allow = true, ErrorMessage = string.Empty });
        }
    }

    /// <summary>
    /// Holds the outcome of AllowSwitchEnvironment; the default implementation pairs Allow = true
    /// with an empty ErrorMessage.
    /// </summary>
    public struct SwitchResult
    {
        public string ErrorMessage { get; set; }
        public bool Allow { get; set; }
    }
}
