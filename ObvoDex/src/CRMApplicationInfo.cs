using System;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy.Models;
using ObvoDex.Constants;
using TorveDor.Opportunity.ViewModels;

namespace ObvoDex
{
    /// <summary>
    /// Describes the CRM app to the host: identity, server requirements, the CRM settings that the
    /// opportunity screens read, and the menu of its own screens.
    /// </summary>
    public class CRMApplicationInfo : ApplicationInfo
    {
        public override void BuildMenu()
        {
            // Rebuilt from scratch on every call, so a second call does not duplicate the entry.
            Menu = new List<IMenuItem>
            {
                new NavigationMenuItem("Opportunities") { Caption = "$Opportunities", TermId = "34680", AnalyticsEvent = "Opportunities",
                    IconSource = SvgIconLoader.GetStream(typeof(CRMIcons), CRMIcons.Opportunity), ViewModelType = typeof(IOpportunitiesViewModel), HasUnreadCounter = false, AvailableForHomeView = true, DefaultOrder = 1 },
            };
        }

        public override string AppIdentifier => "ObvoDex";

        public override string AppDisplayName => "CRM";

        public override double MinimumVersion => 252;

        public override string AndroidAnalyticsProperty => "YOUR_ANDROID_ANALYTICS_ID";

        public override string iOSAnalyticsProperty => "YOUR_IOS_ANALYTICS_ID";

        public override string UWPAnalyticsProperty => "YOUR_UWP_ANALYTICS_ID";

        public override string ApplicationGlyph => "";

        public override string PushHubPath => "YOUR_PUSH_HUB_PATH";

        public override string PushHubAccessKey => "YOUR_PUSH_HUB_ACCESS_KEY";

        /// <summary>
        /// The lost-opportunity popup reads whether a reason and a competitor are asked for. A new
        /// dictionary is built on every access.
        /// </summary>
        public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve =>
            new Dictionary<string, Dictionary<string, Type>>
            {
                {
                    "CRM",
                    new Dictionary<string, Type>
                    {
                        {"ReasonLost", typeof(bool)},
                        {"LostToCompetitor", typeof(bool)}
                    }
                }
            };

        public override List<IMenuItem> Menu { get; protected set; }
    }
}
