/*
 * Describes one application to the host framework. It gives identity and display values, the
 * minimum version, push and analytics keys, and the HRM settings to fetch, each paired with the
 * type it is read as. ResetData runs the base reset and then clears the social module's database.
 * BuildMenu builds the navigation list from scratch. It adds the social entries to the front only
 * when both the server version and the user allow it, then numbers every entry in its final
 * position. It then asks the container for the calendar cache and sets up its weeks.
 */
using Calvetro.SelfService.Constants;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Models;
using TorveDor.Request.Constants;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Social;
using DryIoc;
using TorveDor.Social.Constants;
using TorveDor.Social.ViewModels;
using TorveDor.Employee.Constants;
using TorveDor.Employee.ViewModels;
using TorveDor.Absence.Constants;
using TorveDor.Absence.ViewModels;
using Calvetro.SelfService.ViewModels;
using TorveDor.Request.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calvetro.SelfService
{
    public class SelfServiceApplicationInfo : ApplicationInfo
    {
        public override string AppIdentifier => "Calvetro.SelfService";
        public override string AppDisplayName => "Self Service";
        public override double MinimumVersion => 252;
        public override string ApplicationGlyph => "";
        public override string PushHubPath => "YOUR_PUSH_HUB_PATH";
        public override string PushHubAccessKey => "YOUR_PUSH_HUB_ACCESS_KEY";
        public override string AndroidAnalyticsProperty => "YOUR_ANDROID_ANALYTICS_ID";
        public override string iOSAnalyticsProperty => "YOUR_IOS_ANALYTICS_ID";
        public override string UWPAnalyticsProperty => "YOUR_UWP_ANALYTICS_ID";

        /// <summary>
        /// Being expression-bodied, this builds a new dictionary on every read. The outer key "HRM"
        /// groups the setting names. Each inner entry maps a setting name to the type it should be
        /// read as: int for the two request types and bool for ViewHourDay.
        /// </summary>
        public override Dictionary<string, Dictionary<string, System.Type>> SynergySettingsToRetrieve => new Dictionary<string, Dictionary<string, System.Type>>()
        {
            { "HRM", new Dictionary<string, System.Type>() {
                { "VacationRequestType", typeof(int) },
                { "SickRequestType", typeof(int) },
                { "ViewHourDay", typeof(bool) },
            }
            },
        };

        public override async Task ResetData()
        {
            // The base reset is awaited to completion before the social database is cleared, so
            // the two resets never overlap.
            await base.ResetData();
            SocialModule.ResetDatabase();
        }

        /// <summary>
        /// Only BuildMenu assigns this in the code shown, so it stays null until BuildMenu has run.
        /// </summary>
        override public List<IMenuItem> Menu { get; protected set; }

        public override void BuildMenu()
        {
            // Assigning a new list on each call replaces the old menu, so calling BuildMenu again
            // does not duplicate entries.
            Menu = new List<IMenuItem>()
            {
                new NavigationMenuItem("Workflow")
                {
                    // Among the seven base entries, only Workflow sets HasUnreadCounter and
                    // AvailableForHomeView to true.
                    Caption = "$Workflow",
                    TermId = "224",
                    AnalyticsEvent = "Inbox",
                    IconSource = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Inbox),
                    ViewModelType = typeof(IInboxViewModel),
                    HasUnreadCounter = true,
                    AvailableForHomeView = true
                },
                new NavigationMenuItem("TimeOff")
                {
                    Caption = "$TimeOff",
                    TermId = "37025",
                    AnalyticsEvent = "TimeOff",
                    IconSource = SvgIconLoader.GetStream(typeof(AbsenceIcons), AbsenceIcons.TimeOff),
                    ViewModelType = typeof(ITimeOffListViewModel),
                    HasUnreadCounter = false
                },
                new NavigationMenuItem("SickLeave")
                {
                    Caption = "$Sick Leave",
                    TermId = "37718",
                    AnalyticsEvent = "SickLeave",
                    IconSource = SvgIconLoader.GetStream(typeof(AbsenceIcons), AbsenceIcons.SickLeave),
                    ViewModelType = typeof(ISickLeaveListViewModel),
                    HasUnreadCounter = false
                },
                new NavigationMenuItem("Employees")
                {
                    Caption = "$Employees",
                    TermId = "8557",
                    AnalyticsEvent = "EmployeeList",
                    IconSource = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Employee),
                    ViewModelType = typeof(IEmployeeListViewModel),
                    HasUnreadCounter = false
                },
                new SeperatorMenuItem("Separator1"),
                new NavigationMenuItem("Payroll")
                {
                    Caption = "$Salary Slips",
                    TermId = "1004",
                    AnalyticsEvent = "PayRoll",
                    IconSource = SvgIconLoader.GetStream(typeof(SelfServiceIcons), SelfServiceIcons.Payroll),
                    ViewModelType = typeof(IPayrollListViewModel),
                    HasUnreadCounter = false
                },
                new NavigationMenuItem("PersonalFiles")
                {
                    Caption = "$Personal Files",
                    TermId = "3220",
                    AnalyticsEvent = "PersonalFiles",
                    IconSource = SvgIconLoader.GetStream(typeof(SelfServiceIcons), SelfServiceIcons.PersonalFiles),
                    ViewModelType = typeof(IPersonalFilesViewModel),
                    HasUnreadCounter = false
                }
            };

            // The social entries need both a server version of at least 259 and a user with a
            // social identity. If either check fails, the menu keeps its seven base entries.
            if (ServerInfo.ServerVersion >= 259)
            {
                if (UserInfo.SocialIdentity.HasValue)
                {
                    // The inserts at indices 0, 1 and 2 run in sequence, so they end up as
                    // Timeline, Groups, Separator2, followed by the original Workflow entry. That
                    // gives ten entries in total.
                    Menu.Insert(0, new NavigationMenuItem("TimeLine")
                    {
                        Caption = "$Timeline",
                        TermId = "42826",
                        AnalyticsEvent = "SocialActivityFeed",
                        IconSource = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.TimeLine),
                        ViewModelType = typeof(IActivityFeedViewModel),
                        HasUnreadCounter = false,
                        AvailableForHomeView = true
                    });
                    Menu.Insert(1, new NavigationMenuItem("Groups")
                    {
                        Caption = "$Groups",
                        TermId = "6193",
                        AnalyticsEvent = "SocialGroups",
                        IconSource = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Groups),
                        ViewModelType = typeof(IGroupsListViewModel),
                        HasUnreadCounter = false
                    });
                    // This separator keeps the social block apart from Workflow. Separator1 still
                    // sits between Employees and Payroll.
                    Menu.Insert(2, new SeperatorMenuItem("Separator2"));
                }
            }

            // Numbering runs after the conditional inserts, so DefaultOrder follows the final
            // positions and starts at 1. Separators get numbers too. With social entries, Timeline
            // is 1, Workflow 4 and PersonalFiles 10. Without them, Workflow is 1 and PersonalFiles
            // 7.
            var order = 0;
            foreach (var item in Menu)
            {
                order++;
                item.DefaultOrder = order;
            }

            // With IfUnresolved.Throw, DryIoc throws when no ICalendarCache is registered.
            // BuildMenu then fails here after Menu has already been assigned and numbered, so the
            // week setup never runs.
            var calendarCache = IoC.Container.Resolve<ICalendarCache>(IfUnresolved.Throw);
            calendarCache?.InitializeWeeks();
        }
    }
}
