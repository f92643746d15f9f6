/*
 * Checks SynergyApplicationInfo's menu for several server versions, modules and users, along with
 * the App's registrations and terms, its menu counters, and the menu selector that rewrites the
 * menu and settings. Info swaps the global container for one that holds a SettingsDataSource over
 * MemorySettings. The shared _settings field lets a test read back what BuildMenu,
 * ApplyAdminMenuRights or the selector wrote. App members are called on an instance made without
 * running its constructor, and its private methods are invoked by reflection. Tests build the menu
 * before using admin rights or the selector, since both work on the built list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Calvetro.SelfService.ViewModels;
using Calvetro.Synergy.ViewModels;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using DryIoc;
using Xunit;

namespace Calvetro.Synergy.Tests;

/// <summary>
/// The Synergy app's registrations, the menu it builds for a server version, its modules and the
/// user, and the first-start menu selector. These tests set the global container, so they run one
/// after the other.
/// </summary>
[Collection("IoC")]
public class SynergyAppTests
{
    /// <summary>
    /// Every identifier of the fullest menu in display order, with MandatorySeparator entries left
    /// out; the identifiers are compared exactly as spelled.
    /// </summary>
    private static readonly string[] FullMenu =
    {
        "TimeLine", "Groups", "Chats", "SeperatorTwo", "Workflow", "Nearby", "SeperatorThree", "Calendar",
        "Opportunities", "TimeOff", "SickLeave", "Payroll", "PersonalFiles", "ExpenseClaim", "SeperatorOne",
        "Accounts", "Contacts", "Employees", "Requests", "Documents", "Items", "Surveys", "Notes", "Projects",
        "Reports", "Weeklist", "Overduelist"
    };

    /// <summary>
    /// Runs the product's and the app's registrations on a fresh container, in the order the
    /// start runs them (the App is created without its constructor, which needs a running Forms
    /// host).
    /// </summary>
    private static Container Registered()
    {
        var container = new Container();
        // The registrator wraps the container, so everything the App registers through it ends up
        // in the returned container.
        var registrator = new DependencyRegistrator(container, new NavigationService());
        // GetUninitializedObject skips every constructor and field initializer, so the
        // registration methods run on a bare instance.
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        foreach (var name in new[] { "RegisterProductDependencies", "RegisterDependencies" })
        {
            typeof(App).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, new object[] { registrator });
        }
        return container;
    }

    /// <summary>
    /// Each Info call replaces this store, and tests read it back after the menu, admin rights or
    /// selector have run.
    /// </summary>
    private static SettingsDataSource _settings;

    private static SynergyApplicationInfo Info(double serverVersion, Guid? socialIdentity, params string[] modules)
    {
        _settings = new SettingsDataSource(new MemorySettings());
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ICoreSettings>(_settings);
        return new SynergyApplicationInfo
        {
            ServerInfo = new ServerInfo { ServerVersion = serverVersion, CSModules = modules.ToList() },
            UserInfo = new UserInfo { SocialIdentity = socialIdentity }
        };
    }

    /// <summary>
    /// MandatorySeparator entries are dropped so the assertions compare only the listed items.
    /// </summary>
    private static IEnumerable<string> Identifiers(IEnumerable<IMenuItem> menu) =>
        menu.Select(item => item.Identifier).Where(identifier => identifier != "MandatorySeparator");

    [Fact]
    public void EveryItemOfTheFullestMenuAndTheMenuSelectorOpenARegisteredScreen()
    {
        var container = Registered();
        var info = Info(266, Guid.NewGuid(), "CSSS");
        info.BuildMenu();

        // Only NavigationMenuItem entries open a screen: the 27 identifiers minus the three
        // Seperator entries leave 24.
        var screens = info.Menu.OfType<NavigationMenuItem>().Select(item => item.ViewModelType).ToList();
        Assert.Equal(24, screens.Count);
        // The type name is the failure message, so a missing registration names its screen.
        Assert.All(screens, type => Assert.True(container.IsRegistered(type, null), type.Name));
        Assert.True(container.IsRegistered<IMenuSelectorViewModel>());
    }

    [Fact]
    public void ANewServerWithSurveysAndASocialUserGetsEveryItemNumberedInOrder()
    {
        var info = Info(266, Guid.NewGuid(), "CSSS");
        info.BuildMenu();

        Assert.Equal(FullMenu, Identifiers(info.Menu));
        // DefaultOrder must run from 1 to 27 without gaps over every item except
        // MandatorySeparator.
        Assert.Equal(Enumerable.Range(1, FullMenu.Length), info.Menu.OfType<IMenuItem>().Where(item => item.Identifier != "MandatorySeparator").Select(item => item.DefaultOrder));
    }

    [Fact]
    public void TheOldestServerGetsOnlyTheBaseItemsAndReports()
    {
        // A social identity is given here, yet no social items appear at 252, so the server
        // version gates them before the user does.
        var info = Info(252, Guid.NewGuid());
        info.BuildMenu();

        Assert.Equal(new[] { "Workflow", "Calendar", "Opportunities", "TimeOff", "SickLeave", "Payroll", "PersonalFiles", "ExpenseClaim",
            "SeperatorOne", "Accounts", "Contacts", "Employees", "Requests", "Documents", "Reports" }, Identifiers(info.Menu));
    }

    [Fact]
    public void BeforeServer264ASocialUserGetsNoChatAndNearbyFollowsCalendar()
    {
        var info = Info(263, Guid.NewGuid());
        info.BuildMenu();

        // At 263, Nearby comes directly after Calendar with SeperatorThree behind it; at 266 it
        // sits between Workflow and SeperatorThree instead.
        Assert.Equal(new[] { "TimeLine", "Groups", "SeperatorTwo", "Workflow", "Calendar", "Nearby", "SeperatorThree", "Opportunities" },
            Identifiers(info.Menu).Take(8));
        Assert.DoesNotContain("Chats", Identifiers(info.Menu));
    }

    [Fact]
    public void AUserWithoutSocialIdentityGetsNearbyAfterSickLeaveAndNoSocialItems()
    {
        var info = Info(262, null);
        info.BuildMenu();

        var menu = Identifiers(info.Menu).ToList();
        // Without a social identity, Nearby moves below SickLeave and SeperatorThree is absent
        // along with the social items.
        Assert.Equal(new[] { "Workflow", "Calendar", "Opportunities", "TimeOff", "SickLeave", "Nearby", "Payroll" }, menu.Take(7));
        Assert.DoesNotContain("TimeLine", menu);
        Assert.DoesNotContain("SeperatorThree", menu);
        Assert.DoesNotContain("Projects", menu);
    }

    [Fact]
    public void OnFirstStartOnlyTheDefaultItemsAreShownAndAUsersLaterChoiceIsKept()
    {
        var info = Info(266, Guid.NewGuid(), "CSSS");
        info.BuildMenu();
        // On first start with no saved choices, only the default items stay: 19 of the 27, with
        // Payroll and Opportunities hidden and saved as not selected.
        info.ApplyAdminMenuRights();

        var shown = Identifiers(info.Menu).ToList();
        Assert.Equal(19, shown.Count);
        Assert.DoesNotContain("Payroll", shown);
        Assert.DoesNotContain("Opportunities", shown);
        Assert.False(_settings.GetMenuInfo("menu_Payroll").IsSelected);

        // A saved choice overrides the default, so the second apply shows Payroll while the
        // default items such as Workflow remain.
        _settings.SetMenuInfo("menu_Payroll", new MenuSetting { IsSelected = true, Order = 1 });
        info.ApplyAdminMenuRights();
        Assert.Contains("Payroll", Identifiers(info.Menu));
        Assert.Contains("Workflow", Identifiers(info.Menu));
    }

    [Fact]
    public void TheTermsOfEveryModuleOnTheMenuAreMerged()
    {
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        // ProvideTerms runs on the bare App; the test checks only that every module's keys are
        // present, not which value wins when a key repeats.
        var terms = (Dictionary<string, string>)typeof(App).GetMethod("ProvideTerms", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(app, null);

        var tables = new[]
        {
            TorveDor.Request.Helpers.Terms.GetRequestTerms(), TorveDor.Request.HourEntry.Helpers.Terms.GetPSATerms(),
            TorveDor.Opportunity.Helpers.Terms.GetOpportunityTerms(), TorveDor.Account.Helpers.Terms.GetAccountTerms(),
            TorveDor.Employee.Helpers.Terms.GetEmployeeTerms(),
            TorveDor.Expense.Helpers.Terms.GetExpenseTerms(), TorveDor.Document.Helpers.Terms.GetDocumentTerms(),
            TorveDor.Project.Helpers.Terms.GetProjectTerms(), TorveDor.Social.Helpers.Terms.GetSocialTerms()
        };
        Assert.All(tables.SelectMany(table => table.Keys), key => Assert.True(terms.ContainsKey(key), key));
    }

    [Fact]
    public async System.Threading.Tasks.Task WorkflowCountsUnreadRequestsOverduelistOverdueHoursAndOtherItemsNothing()
    {
        IoC.Container = new Container();
        // The Counting proxies return the number given here for any count method, 3 for requests
        // and 2 for hour entries, so each counter can be traced to its repository.
        IoC.Container.RegisterInstance(Counting.Create<TorveDor.Request.Repositories.IRequestRepository>(3));
        IoC.Container.RegisterInstance(Counting.Create<TorveDor.Request.HourEntry.Repositories.IHourEntryRepository>(2));
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));

        Assert.Equal(3, await app.GetMenuCounter("Workflow"));
        Assert.Equal(2, await app.GetMenuCounter("Overduelist"));
        // Chats takes no count from either registered repository, so its counter is 0.
        Assert.Equal(0, await app.GetMenuCounter("Chats"));
    }

    [Fact]
    public void TheMenuSelectorOpensOnFirstStartUnlessTheServerLocksTheMenu()
    {
        var info = Info(266, null);
        var navigation = DispatchProxy.Create<INavigationService, NavigationRecorder>();
        var recorder = (NavigationRecorder)(object)navigation;

        // With the menu unlocked, the first start opens the selector as a single page.
        info.FirstStartupAction(navigation, info);
        Assert.Equal(new[] { "SetSinglePage<IMenuSelectorViewModel>" }, recorder.Calls);

        recorder.Calls.Clear();
        // LockMenu skips the selector entirely, so no navigation call is made.
        info.ServerInfo.LockMenu = true;
        info.FirstStartupAction(navigation, info);
        Assert.Empty(recorder.Calls);
    }

    private static (MenuSelectorViewModel Selector, NavigationRecorder Navigation) Selector(SynergyApplicationInfo info)
    {
        // Application.Current holds a bare App before the selector is built, and the same
        // _settings object is passed for both of its settings parameters.
        Xamarin.Forms.Application.Current = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        var navigation = DispatchProxy.Create<INavigationService, NavigationRecorder>();
        return (new MenuSelectorViewModel(navigation, info, _settings, _settings), (NavigationRecorder)(object)navigation);
    }

    [Fact]
    public void ChoosingSelfServiceShowsItsItemsInItsOrderAndHidesTheRest()
    {
        var info = Info(266, Guid.NewGuid(), "CSSS");
        info.BuildMenu();
        var (selector, navigation) = Selector(info);

        selector.OnSelfServiceClicked.Execute(null);

        // The self-service choice lays out its twelve items in its own order and with its own
        // separator identifiers, numbered 1 to 12; every other item is hidden.
        Assert.Equal(new[] { "TimeLine", "Groups", "Chats", "SeperatorOne", "Workflow", "TimeOff", "SeperatorTwo", "SickLeave", "Notes", "Employees", "Payroll", "PersonalFiles" },
            info.Menu.Select(item => item.Identifier));
        Assert.Equal(Enumerable.Range(1, 12), info.Menu.Select(item => item.Order));
        Assert.True(_settings.GetMenuInfo("menu_PersonalFiles").IsSelected);
        // EditableMenu index 12 is the first item after the twelve chosen ones, and it is saved
        // unselected at order 13, continuing the numbering.
        var firstUnlisted = _settings.GetMenuInfo("menu_" + info.EditableMenu[12].Identifier);
        Assert.False(firstUnlisted.IsSelected);
        Assert.Equal(13, firstUnlisted.Order);
        // The first chosen item, TimeLine, becomes home, both as the home view model and as
        // StartupView.
        Assert.Equal(typeof(TorveDor.Social.ViewModels.IActivityFeedViewModel), info.HomeViewModel);
        Assert.Equal("TimeLine", _settings.StartupView);
        // The selector ends with a single shell reset.
        Assert.Equal(new[] { "SetShellPage" }, navigation.Calls);
    }

    [Fact]
    public void IdsMissingOnTheServerStillTakeTheirPlaceAndHomeIsTheFirstScreen()
    {
        var info = Info(252, null);
        info.BuildMenu();
        var (selector, _) = Selector(info);

        selector.OnHourEntryClicked.Execute(null);

        // On a 252 server without social identity only four items of the hour entry set exist;
        // each keeps its place in the full set, giving orders 3, 4, 5 and 11 with gaps where the
        // other items would be.
        Assert.Equal(new[] { "SeperatorOne", "Workflow", "Calendar", "Accounts" }, info.Menu.Select(item => item.Identifier));
        Assert.Equal(new[] { 3, 4, 5, 11 }, info.Menu.Select(item => item.Order));
        // Home is Workflow, the first item that opens a screen, because SeperatorOne comes before
        // it.
        Assert.Equal(typeof(TorveDor.Request.ViewModels.IInboxViewModel), info.HomeViewModel);
        Assert.Equal("Workflow", _settings.StartupView);
    }

    [Fact]
    public void ChoosingDefaultLeavesTheMenuAndTheSettingsAsTheyAre()
    {
        var info = Info(266, Guid.NewGuid(), "CSSS");
        info.BuildMenu();
        var before = info.Menu.ToList();
        var (selector, navigation) = Selector(info);

        selector.OnAllClicked.Execute(null);

        // OnAllClicked keeps the same item instances in the same order and writes no menu
        // settings.
        Assert.Equal(before, info.Menu);
        Assert.Null(_settings.GetMenuInfo("menu_Workflow"));
        Assert.Equal(new[] { "SetShellPage" }, navigation.Calls);
    }
}
