/*
 * Configures the Synergy app on top of ApplicationInfo. It builds the navigation menu from the
 * server's version, its modules and whether the user has a social identity, then numbers every
 * item by its final position. On first use it decides which items are shown by default and,
 * outside the menu editor, stores each choice with the item's DefaultOrder. ApplyDefaultMenu reads
 * the DefaultOrder values that BuildMenu assigns, so the items passed to it need to be numbered
 * first. The remaining members are fixed flags and identifiers, the server settings groups to
 * fetch, and a first-start step that opens the menu selector unless the server locks the menu.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Models;
using TorveDor.Absence.Constants;
using TorveDor.Absence.ViewModels;
using TorveDor.Account.Constants;
using TorveDor.Account.ViewModels;
using TorveDor.Document.Constants;
using TorveDor.Document.ViewModels;
using TorveDor.Employee.Constants;
using TorveDor.Employee.ViewModels;
using TorveDor.Expense.Constants;
using TorveDor.Expense.ViewModels;
using TorveDor.Item.Constants;
using TorveDor.Item.ViewModels;
using TorveDor.Opportunity.ViewModels;
using TorveDor.Project.Constants;
using TorveDor.Project.ViewModels;
using TorveDor.Report.Constants;
using TorveDor.Report.ViewModels;
using TorveDor.Request.Constants;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.ViewModels;
using TorveDor.Social.Constants;
using TorveDor.Social.ViewModels;
using TorveDor.Survey.Constants;
using TorveDor.Survey.ViewModels;
using Calvetro.SelfService.ViewModels;
using Calvetro.Synergy.Constants;
using Calvetro.Synergy.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvetro.Synergy
{
  public class SynergyApplicationInfo : ApplicationInfo
  {
    /// <summary>
    /// Builds a fresh list each call in three stages: a fixed core list, conditional items appended
    /// to the end, and social and nearby items inserted at fixed indexes. It then gives each item a
    /// 1-based DefaultOrder from its final position and hands over to the base class.
    /// </summary>
    public override void BuildMenu()
    {
      // These fourteen items are always present. Their order, Workflow first and Documents last,
      // is the base that later Insert indexes count against.
      Menu = new List<IMenuItem>() {
        #region Internal MenuItems

        new NavigationMenuItem("Workflow") { MenuItemIdentifier = 4, Caption = "$Workflow", TermId = "224", AnalyticsEvent="Inbox",
          IconSource = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Inbox), ViewModelType = typeof(IInboxViewModel), HasUnreadCounter = true, AvailableForHomeView = true},

        new NavigationMenuItem("Calendar") { MenuItemIdentifier = 6, Caption = "$Calendar", TermId = "8422", AnalyticsEvent="Calendar",
          IconSource = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Calendar), ViewModelType = typeof(ICalendarViewModel), HasUnreadCounter = false, AvailableForHomeView = true },
        new NavigationMenuItem("Opportunities") { MenuItemIdentifier = 16, Caption = "$Opportunities", TermId = "34680", AnalyticsEvent="Opportunities",
          IconSource = SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.Opportunity), ViewModelType = typeof(IOpportunitiesViewModel), HasUnreadCounter = false, AvailableForHomeView = false },
        new NavigationMenuItem("TimeOff") { MenuItemIdentifier = 7, Caption = "$TimeOff", TermId = "37025", AnalyticsEvent="TimeOff",
          IconSource = SvgIconLoader.GetStream(typeof(AbsenceIcons), AbsenceIcons.TimeOff), ViewModelType = typeof(ITimeOffListViewModel), HasUnreadCounter = false },
        new NavigationMenuItem("SickLeave") { MenuItemIdentifier = 19, Caption = "$Sick Leave", TermId = "37718", AnalyticsEvent="SickLeave",
          IconSource = SvgIconLoader.GetStream(typeof(AbsenceIcons), AbsenceIcons.SickLeave), ViewModelType = typeof(ISickLeaveListViewModel), HasUnreadCounter = false },

        new NavigationMenuItem("Payroll") { MenuItemIdentifier = 20, Caption = "$Salary Slips", TermId = "1004", AnalyticsEvent="PayRoll",
          IconSource = SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.Payroll), ViewModelType = typeof(IPayrollListViewModel), HasUnreadCounter = false},
        new NavigationMenuItem("PersonalFiles") { MenuItemIdentifier = 21, Caption = "$Personal Files", TermId = "3220", AnalyticsEvent="PersonalFiles",
          IconSource = SvgIconLoader.GetStream(typeof(SynergyIcons), SynergyIcons.PersonalFiles), ViewModelType = typeof(IPersonalFilesViewModel), HasUnreadCounter = false},
        new NavigationMenuItem("ExpenseClaim") { MenuItemIdentifier = 8, Caption = "$Expense claim", TermId = "40572", AnalyticsEvent="Expenses",
          IconSource = SvgIconLoader.GetStream(typeof(ExpenseIcons), ExpenseIcons.Expense), ViewModelType = typeof(IExpenseListViewModel), HasUnreadCounter = false},

        new SeperatorMenuItem("SeperatorOne") { MenuItemIdentifier = 97 },

        new NavigationMenuItem("Accounts") { MenuItemIdentifier = 9, Caption = "$Accounts", TermId = "9", AnalyticsEvent="AccountList",
          IconSource = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Account), ViewModelType = typeof(IAccountListViewModel), HasUnreadCounter = false },
        new NavigationMenuItem("Contacts") { MenuItemIdentifier = 10, Caption = "$Contacts", TermId = "291", AnalyticsEvent="ContactsList",
          IconSource = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson), ViewModelType = typeof(IContactListViewModel), HasUnreadCounter = false },
        new NavigationMenuItem("Employees") { MenuItemIdentifier = 11, Caption = "$Employees", TermId = "8557", AnalyticsEvent="EmployeeList",
          IconSource = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Employee), ViewModelType = typeof(IEmployeeListViewModel), HasUnreadCounter = false },
        new NavigationMenuItem("Requests") { MenuItemIdentifier = 12, Caption = "$Requests", TermId = "17", AnalyticsEvent="ActivitiesList",
          IconSource = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request), ViewModelType = typeof(IRequestListViewModel), HasUnreadCounter = false },
        new NavigationMenuItem("Documents") { MenuItemIdentifier = 13, Caption = "$Documents", TermId = "8550", AnalyticsEvent="RecentDocumentList",
          IconSource = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document), ViewModelType = typeof(IDocumentListViewModel), HasUnreadCounter = false },

        #endregion
      };


      // Appended items keep the order of these checks (Items, Surveys, Notes, Projects, Reports,
      // then the hour-entry pair), so each one that is present comes after Documents.
      if (ServerInfo.ServerVersion >= 266)
        Menu.Add(new NavigationMenuItem("Items") { MenuItemIdentifier = 18, Caption = "$Items", TermId = "9889", AnalyticsEvent="ItemsList",
          IconSource = SvgIconLoader.GetStream(typeof(ItemIcons), ItemIcons.Item), ViewModelType = typeof(IItemListViewModel), HasUnreadCounter = false });

      // Surveys depends on a server module rather than on the version, so it can appear on any
      // server version.
      if (ServerInfo.CSModules.Contains("CSSS"))
        Menu.Add(new NavigationMenuItem("Surveys") { MenuItemIdentifier = 107, Caption = "Surveys", TermId = "294902", AnalyticsEvent="SurveyList",
          IconSource = SvgIconLoader.GetStream(typeof(SurveyIcons), SurveyIcons.Survey), ViewModelType = typeof(ISurveyListViewModel), HasUnreadCounter = false });

      if (ServerInfo.ServerVersion >= 265)
        Menu.Add(new NavigationMenuItem("Notes") { MenuItemIdentifier = 14, Caption = "$Notes", TermId = "19582", AnalyticsEvent="Notes",
          IconSource = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Notes), ViewModelType = typeof(INotesListViewModel), HasUnreadCounter = false });

      // ServerVersion is compared as a number, so 262.1 rules out 262 and lets 263 through.
      if (ServerInfo.ServerVersion >= 262.1)
        Menu.Add(new NavigationMenuItem("Projects") { MenuItemIdentifier = 15, Caption = "$Projects", TermId = "8671", AnalyticsEvent="RecentProjectList",
          IconSource = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.Project), ViewModelType = typeof(IProjectListViewModel), HasUnreadCounter = false });

      // Reports is added whatever the server version, directly after any conditional items added
      // above.
      Menu.Add(new NavigationMenuItem("Reports") { MenuItemIdentifier = 17, Caption = "$Reports", TermId = "37213", AnalyticsEvent = "Reports",
        IconSource = SvgIconLoader.GetStream(typeof(ReportIcons), ReportIcons.Report), ViewModelType = typeof(IReportsViewModel), HasUnreadCounter = false , AvailableForHomeView = false});

      // Weeklist and Overduelist are added or left out together.
      if (ServerInfo.ServerVersion >= 254)
      {
        Menu.Add(new NavigationMenuItem("Weeklist") { MenuItemIdentifier = 22, Caption = "$Weeklist", TermId = "27459", AnalyticsEvent = "Hour Entries",
          IconSource = SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Weeklist), ViewModelType = typeof(IWeekListViewModel), HasUnreadCounter = false, AvailableForHomeView = true });
        Menu.Add(new NavigationMenuItem("Overduelist") { MenuItemIdentifier = 23, Caption = "$Overdue", TermId = "43953", AnalyticsEvent = "Overdue hours",
          IconSource = SvgIconLoader.GetStream(typeof(HourEntryIcons), HourEntryIcons.Overdue), ViewModelType = typeof(IOverdueListViewModel), HasUnreadCounter = true, AvailableForHomeView = false });
      }

      if (ServerInfo.ServerVersion >= 259)
      {
        // The social items go to the front of the list, so they push every core item further down.
        if (UserInfo.SocialIdentity.HasValue)
        {
          Menu.Insert(0, new NavigationMenuItem("TimeLine") { MenuItemIdentifier = 1, Caption = "$Timeline", TermId = "42826", AnalyticsEvent="SocialActivityFeed",
            IconSource = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.TimeLine), ViewModelType = typeof(IActivityFeedViewModel), HasUnreadCounter = false , AvailableForHomeView = true});
          Menu.Insert(1, new NavigationMenuItem("Groups") { MenuItemIdentifier = 2, Caption = "$Groups", TermId = "6193", AnalyticsEvent="SocialGroups",
            IconSource = SvgIconLoader.GetStream(typeof(SocialIcons), SocialIcons.Groups), ViewModelType = typeof(IGroupsListViewModel), HasUnreadCounter = false });

          // AllowChat also requires version 264, so Chats needs both that version and a social
          // identity. Without chat, SeperatorTwo moves up to index 2.
          if (AllowChat)
          {
            Menu.Insert(2, new NavigationMenuItem("Chats") { MenuItemIdentifier = 3, Caption = "Chats", TermId = "43783", AnalyticsEvent="Chats",
              IconSource = SvgIconLoader.GetStream(CoreIcons.Chat), ViewModelType = typeof(CyveTix.Synergy.ViewModels.Chat.IChatListViewModel), HasUnreadCounter = true, AvailableForHomeView = true});
            Menu.Insert(3, new SeperatorMenuItem("SeperatorTwo") { MenuItemIdentifier = 98 });
          }
          else
            Menu.Insert(2, new SeperatorMenuItem("SeperatorTwo") { MenuItemIdentifier = 98 });
        }

        // Index 5 is fixed, so Nearby's neighbours depend on what was inserted before it. With
        // social identity and chat the list is TimeLine, Groups, Chats, SeperatorTwo, Workflow, so
        // Nearby follows Workflow. Without a social identity it lands after SickLeave, ahead of
        // Payroll.
        Menu.Insert(5, new NavigationMenuItem("Nearby") { MenuItemIdentifier = 5, Caption = "$Nearby", TermId = "42512", AnalyticsEvent="Nearby",
          IconSource = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Nearby), ViewModelType = typeof(INearbyViewModel), HasUnreadCounter = false });
        // Index 6 is the slot directly after Nearby, so this separator always follows it.
        if (UserInfo.SocialIdentity.HasValue)
          Menu.Insert(6, new SeperatorMenuItem("SeperatorThree") { MenuItemIdentifier = 99 });
      }

      // Numbering starts at 1 and runs after every insert. In the social-with-chat case, TimeLine
      // gets 1, Workflow 5 and Nearby 6.
      var i = 0;
      foreach (var item in Menu)
      {
        ++i;
        item.DefaultOrder = i;
      }

      // The base call comes last, once every item has its DefaultOrder.
      base.BuildMenu();
    }

    #region Overrides

    #region Booleans/Booleans/ints

    public override bool UseAdminMenuRights => true;

    public override bool UseBadge => true;

    public override bool MenuIconsOriginalColor => false;

    public override bool UseTips => true;

    /// <summary>
    /// BuildMenu reads this flag when deciding whether to insert the Chats entry.
    /// </summary>
    public override bool AllowChat => ServerInfo.ServerVersion >= 264;

    #endregion

    #region Strings/numbers/objects

    public override string AppIdentifier => "Calvetro.Synergy";

    public override string AppDisplayName => "Synergy";

    public override double MinimumVersion => 252;

    public override ThemeHelper.Theme DefaultTheme => ThemeHelper.Theme.Synergy;

    public override bool IsThemeSettinsVisible => true;

    public override string AndroidAnalyticsProperty => "YOUR_ANDROID_ANALYTICS_ID";

    public override string iOSAnalyticsProperty => "YOUR_IOS_ANALYTICS_ID";

    public override string UWPAnalyticsProperty => "YOUR_UWP_ANALYTICS_ID";

    public override string ApplicationGlyph => "&#xe708;";

    public override string PushHubPath => "YOUR_PUSH_HUB_PATH";

    public override string PushHubAccessKey => "YOUR_PUSH_HUB_ACCESS_KEY";

    #endregion

    /// <summary>
    /// The lock flag is read from the passed-in applicationInfo, not from this instance. When the
    /// menu is not locked, the menu selector is set as the single page on first start.
    /// </summary>
    public override void FirstStartupAction(INavigationService navigationService, IApplicationInfo applicationInfo)
    {
      if(!applicationInfo.ServerInfo.LockMenu)
        navigationService.SetSinglePage<IMenuSelectorViewModel>();
    }

    /// <summary>
    /// The outer key is a settings group and the inner map pairs each setting name with the type
    /// expected for its value. The getter builds new dictionaries on every access.
    /// </summary>
    public override Dictionary<string,Dictionary<string,Type>> SynergySettingsToRetrieve =>
      new Dictionary<string, Dictionary<string, Type>>
      {
        {
          "HRM",
          new Dictionary<string, Type>
          {
            {"VacationRequestType", typeof(int)},
            {"SickRequestType", typeof(int)},
            {"ViewHourDay", typeof(bool)},
            {"ExpenseClaimRequestType", typeof(int)},
          }
        },
        {
          "System",
          new Dictionary<string, Type>
          {
            {"CRMAllowTypeSelect", typeof(bool)}
          }
        },
        {
          "CRM",
          new Dictionary<string, Type>
          {
            {"ReasonLost", typeof(bool)},
            {"LostToCompetitor", typeof(bool)}
          }
        },
        {
          "PSA",
          new Dictionary<string, Type>
          {
            {"ShowWeekends", typeof(int)},
            {"ShowProjectHours", typeof(int)},
            {"ShowNonProjectHours", typeof(int)},
            {"HourPlanningRequestType", typeof(int)},
            {"TimesheetInterval", typeof(int)},
            {"TimesheetRequestTypeWeek", typeof(int)},
            {"NonProjectHoursRequestTypes", typeof(int)},
            {"CapacityPlanningRequestType", typeof(int)}
          }
        }
      };

    /// <summary>
    /// Picks the default set of visible items. It acts only when neither ForceMenu nor LockMenu is
    /// set and there is no TemplateMenu. In every case it ends by calling the base implementation.
    /// </summary>
    public override void ApplyDefaultMenu(List<IMenuItem> originalMenu, ICoreSettings settings, bool fromMenuEditor = false)
    {
      if (!ForceMenu && !LockMenu)
      {
        // A null TemplateMenu and an empty one are treated the same way.
        if (TemplateMenu == null || TemplateMenu.Count == 0)
        {
          var apply = false;
          // From the menu editor the defaults are always applied. Otherwise they are applied only
          // if none of the items already has stored menu info, so any saved user choice keeps them
          // from overwriting settings.
          if (fromMenuEditor)
            apply = true;
          else
          {
            apply = true;
            foreach (var item in originalMenu)
            {
              // Null items are tolerated here; the key then becomes just "menu_".
              var menuInfo = settings.GetMenuInfo("menu_" + item?.Identifier);
              if (menuInfo != null)
              {
                apply = false;
                break;
              }
            }
          }

          // Items whose Identifier is null are skipped and keep their current Selected value.
          if (apply)
          {
            foreach (var item in originalMenu)
            {
              if (item.Identifier != null)
              {
                // Only the identifiers listed below start selected. Every other identifier starts
                // hidden, for example Opportunities, SickLeave, Payroll, PersonalFiles, Items,
                // Reports, Weeklist and Overduelist.
                switch (item.Identifier)
                {
                  case "Workflow":
                  case "Calendar":
                  case "Accounts":
                  case "Contacts":
                  case "Employees":
                  case "Requests":
                  case "Documents":
                  case "Notes":
                  case "Surveys":
                  case "Projects":
                  case "TimeLine":
                  case "Groups":
                  case "Chats":
                  case "Nearby":
                  case "SeperatorOne":
                  case "SeperatorTwo":
                  case "SeperatorThree":
                  case "ExpenseClaim":
                  case "TimeOff":
                    item.Selected = true;
                    // From the menu editor only the in-memory Selected flag changes; otherwise the
                    // choice is also stored under "menu_" plus the identifier, together with its
                    // DefaultOrder.
                    if (!fromMenuEditor)
                      settings.SetMenuInfo("menu_" + item.Identifier, new MenuSetting { IsSelected = true, Order = item.DefaultOrder });
                    break;
                  // Any identifier not named above lands here, including items added in the
                  // future, so new menu entries are off by default.
                  default:
                    item.Selected = false;
                    // Storing a hidden entry as well lets the stored-info check above find a saved
                    // choice on a later call, even for items that start hidden.
                    if (!fromMenuEditor)
                      settings.SetMenuInfo("menu_" + item.Identifier, new MenuSetting { IsSelected = false, Order = item.DefaultOrder });
                    break;
                }
              }
            }
          }
        }
      }
      // fromMenuEditor is not passed on, so the base call receives its default value.
      base.ApplyDefaultMenu(originalMenu, settings);
    }

    /// <summary>
    /// BuildMenu replaces this list as a whole, so anything added to the previous list is lost when
    /// the menu is rebuilt.
    /// </summary>
    public override List<IMenuItem> Menu { get; protected set; }

    #endregion
  }
}
