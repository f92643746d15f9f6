/*
 * Turns each entry of the app's what's-new data into a group headed by that entry, keeping the
 * data's order, for a grouped list.
 */
using System.Collections.Generic;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;

namespace CyveTix.App.ViewModels.UserSettings
{
    /// <summary>
    /// One version in the history: its header and its lines.
    /// </summary>
    public class VersionHistoryGroup : List<VersionHistoryItem>
    {
        /// <summary>
        /// A group starts empty; the constructor below adds its items.
        /// </summary>
        public VersionHistoryGroup(WhatsNewDetail header)
        {
            Header = header;
        }

        public WhatsNewDetail Header { get; }
    }

    /// <summary>
    /// Lists every version of the app's what's-new data: its text, then its features as bullets.
    /// </summary>
    public class VersionHistoryViewModel : BaseViewModel, IVersionHistoryViewModel
    {
        public VersionHistoryViewModel(ICoreApplicationInfo applicationInfo)
        {
            AnalyticsScreenName = "VersionHistory";
            Titlebar = new TitlebarViewModel(Translator.Translate("35419", "Version Information"));

            History = new List<VersionHistoryGroup>();
            foreach (var detail in applicationInfo.WhatsNew)
            {
                var group = new VersionHistoryGroup(detail);
                // An entry's text comes first as a non-bullet item, and only when it is not empty.
                if (!string.IsNullOrEmpty(detail.DisplayText))
                {
                    group.Add(new VersionHistoryItem(detail.DisplayText, false));
                }
                // A null Features list counts as empty. An entry with neither text nor features
                // still yields a group holding only its header.
                foreach (var feature in detail.Features ?? new List<WhatsNewFeature>())
                {
                    group.Add(new VersionHistoryItem(feature.DisplayText, true));
                }
                History.Add(group);
            }
        }

        public TitlebarViewModel Titlebar { get; }

        public List<VersionHistoryGroup> History { get; }
    }
}
