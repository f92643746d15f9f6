/*
 * Describes the hour-entry app to the shared base: its identifiers, the minimum version, analytics
 * property names, the default theme and the server settings to fetch. After the settings arrive,
 * SynergySettingsRetrieved adds a derived description for the hour-planning request type, looked
 * up from the request type list with a translated fallback. BuildMenu fills Menu and adds Projects
 * only on new enough servers. It numbers every entry from 1 before calling the base, so Menu is
 * null until it runs.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.Models;

using TorveDor.Request.HourEntry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using TorveDor.Request;
using TorveDor.Request.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;

namespace Calvetro.HourEntry
{
    public class HourEntryApplicationInfo : ApplicationInfo
    {
        public override string AppIdentifier
        {
            get
            {
                return "Calvetro.HourEntry";
            }
        }

        public override string AppDisplayName
        {
            get	
	        { 
		        return "Calvetro Hour Entry";
	        }
        }



        /// <summary>
        /// The app's minimum version is 252. Features gated elsewhere on 262.1 or 262.2 ask for
        /// more than this floor.
        /// </summary>
        public override double MinimumVersion
        {
            get
            {
                return 252;
            }
        }

        public override string ApplicationGlyph
        {
            get
            {
                return "";
            }
        }

        public override bool IsThemeSettinsVisible
        {
            get
            {
                return true;
            }
        }
        
        /// <summary>
        /// The getter creates a new dictionary on every read. It groups setting names under "PSA"
        /// and "HRM", and every setting is declared as int, including NonProjectHoursRequestTypes.
        /// </summary>
        public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve
        {
            get => new Dictionary<string, Dictionary<string, Type>>()
            {
                {
                    "PSA",
                    new Dictionary<string, Type>()
                    {
                        {
                            "ShowWeekends",
                            typeof (int)
                        },
                        {
                            "ShowProjectHours",
                            typeof (int)
                        },
                        {
                            "ShowNonProjectHours",
                            typeof (int)
                        },
                        {
                            "HourPlanningRequestType",
                            typeof (int)
                        },
                        {
                            "TimesheetInterval",
                            typeof (int)
                        },
                        {
                            "TimesheetRequestTypeWeek",
                            typeof (int)
                        },
                        {
                            "NonProjectHoursRequestTypes",
                            typeof (int)
                        },
                        {
                        "CapacityPlanningRequestType",
                        typeof (int)
                    }
                    }
                },
                {
                    "HRM",
                    new Dictionary<string, Type>()
                    {
                        {
                            "VacationRequestType",
                            typeof (int)
                        },
                        {
                            "SickRequestType",
                            typeof (int)
                        }
                    }
                }
            };
        }
        /// <summary>
        /// Stays unset until BuildMenu assigns it. The protected setter keeps assignment inside
        /// this class and its subclasses.
        /// </summary>
        public override List<IMenuItem> Menu { get; protected set; }

        public override string AndroidAnalyticsProperty
        {
            get	
	        { 
		        return "ANDROID_ANALYTICS_APP_ID";
	        }
        }

        public override string iOSAnalyticsProperty
        {
            get
            {
                return "IOS_ANALYTICS_APP_ID";
            }
        }

        public override string UWPAnalyticsProperty
        {
            get
            {
                return "UWP_ANALYTICS_APP_ID";
            }
        }

        public override ThemeHelper.Theme DefaultTheme => ThemeHelper.Theme.GreenLight;

        public override bool MenuIconsOriginalColor => false;

        /// <summary>
        /// Runs only when HourPlanningRequestType was fetched. It scans every request type category
        /// for a type whose ID equals the setting and stores that type's description as
        /// HourPlanningRequestTypeDescription. When nothing is stored, it adds a translated default
        /// instead.
        /// </summary>
        public async override Task SynergySettingsRetrieved()
        {

            if (SynergySettings.Contains("HourPlanningRequestType"))
            {
                var requestRepository = IoC.Container.Resolve<IRequestRepository>();
                if (requestRepository != null)
                {
                    // int.Parse throws FormatException if the stored value is not an integer
                    // string. For example, "12" gives 12 and then matches the type with ID 12.
                    var requestType = int.Parse(SynergySettings["HourPlanningRequestType"].Value.ToString());
                    // The break below leaves only the inner loop, so the remaining categories are
                    // still scanned after a match.
                    foreach (RequestTypeCategory category in await requestRepository.GetRequestTypeList(RequestTypeListMode.Normal))
                    {
                        foreach (RequestType type in category.RequestTypes)
                        {
                            if (type.ID == requestType)
                            {
                                SynergySettings.Add(new CyveTix.Models.SynergySetting { Name = "HourPlanningRequestTypeDescription", Value = type.RequestTypeDescription });
                                break;
                            }
                        }
                    }
                }

                // Covers both an unresolved repository and a request type list with no matching
                // ID, so the description setting exists once this method ends.
                if (!SynergySettings.Contains("HourPlanningRequestTypeDescription"))
                {
                    SynergySettings.Add(new CyveTix.Models.SynergySetting { Name = "HourPlanningRequestTypeDescription", Value = Translator.Translate("38549", "Hour planning") });
                }
            }
        }

      
        public override void BuildMenu()
        {
            // Weeklist and Overduelist always come first, then a separator. Only Overduelist sets
            // HasUnreadCounter, and App.GetMenuCounter returns the overdue count. Weeklist is
            // marked available for the home view and Overduelist is not.
            Menu = new List<IMenuItem> {
                new NavigationMenuItem("Weeklist") { Caption = "$Weeklist", TermId="27459", AnalyticsEvent = "Hour Entries", IconSource = SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Weeklist), ViewModelType = typeof(TorveDor.Request.HourEntry.ViewModels.IWeekListViewModel), HasUnreadCounter = false, AvailableForHomeView = true},
                new NavigationMenuItem("Overduelist") {Caption= "$Overdue" , TermId="226", AnalyticsEvent = "Overdue", IconSource = SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Overdue), ViewModelType = typeof(TorveDor.Request.HourEntry.ViewModels.IOverdueListViewModel), HasUnreadCounter = true, AvailableForHomeView = false},
                new SeperatorMenuItem("Separator1")
            };
            // Projects is appended after the separator only on servers at version 262.1 or higher,
            // the same version the project monitor items require.
            if (ServerInfo.ServerVersion >= 262.1)
            {
                Menu.Add(new NavigationMenuItem("Projects") { Caption = "$Projects", TermId="8671", AnalyticsEvent = "RecentProjectList", IconSource = SvgIconLoader.GetStream(typeof(TorveDor.Project.Constants.ProjectIcons), TorveDor.Project.Constants.ProjectIcons.Project), ViewModelType = typeof(TorveDor.Project.ViewModels.IProjectListViewModel), HasUnreadCounter = false});
            }

            // Numbering starts at 1 and follows list order. With Projects the orders are Weeklist
            // 1, Overduelist 2, Separator1 3 and Projects 4; without it the list stops at 3.
            int order = 0;
            foreach (var menuItem in this.Menu)
            {
                order++;
                menuItem.DefaultOrder = order;
            }

            // The base runs only after Menu is assigned and every DefaultOrder is set.
            base.BuildMenu();
        }


        

    }
}
