/*
 * Checks the hour entry app's registrations and menu. RegisterDependencies runs by reflection on
 * an App created without its constructor, and the menu for a given server version is built. The
 * test compares the menu order, its three screen types, and their registration in that container.
 * The container must also resolve a named entity for hour entry, and the private term provider
 * must merge its term sets into one dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using CyveTix.Tests;
using DryIoc;
using TorveDor.Project.ViewModels;
using TorveDor.Request.HourEntry.ViewModels;
using Xunit;

namespace Calvetro.HourEntry.Tests;

/// <summary>
/// Runs the app's RegisterDependencies on a fresh container (the App is created without its
/// constructor, which needs a running Forms host) and checks the menu it builds against it.
/// </summary>
[Collection("IoC")]
public class AppRegistrationTests
{
    /// <summary>
    /// GetUninitializedObject skips every constructor and field initialiser, so only methods that
    /// need no instance state can work on the result.
    /// </summary>
    private static App Uninitialized() => (App)RuntimeHelpers.GetUninitializedObject(typeof(App));

    [Fact]
    public void FromServer262_1TheProjectsFollowTheHourListsAndEveryScreenIsRegistered()
    {
        var container = new Container();
        var register = typeof(App).GetMethod("RegisterDependencies", BindingFlags.Instance | BindingFlags.NonPublic);
        register.Invoke(Uninitialized(), new object[] { new DependencyRegistrator(container, new NavigationService()) });
        IoC.Container = new Container();
        // The menu is built with only core settings in the static container, backed by an empty
        // in-memory store.
        IoC.Container.RegisterInstance<ICoreSettings>(new SettingsDataSource(new MemorySettings()));

        // With this server version and no modules, the projects item follows the week and overdue
        // lists after a separator.
        var info = new HourEntryApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 262.1, CSModules = new List<string>() } };
        info.BuildMenu();

        Assert.Equal(new[] { "MandatorySeparator", "Weeklist", "Overduelist", "Separator1", "Projects" }, info.Menu.Select(m => m.Identifier));
        var screens = info.Menu.OfType<NavigationMenuItem>().Select(m => m.ViewModelType).ToList();
        // The screens are interface types, and Assert.Equal compares them as an ordered sequence.
        Assert.Equal(new[] { typeof(IWeekListViewModel), typeof(IOverdueListViewModel), typeof(IProjectListViewModel) }, screens);
        Assert.All(screens, type => Assert.True(container.IsRegistered(type, null), type.Name));
        // Resolves the registration keyed "HourEntry" and checks that the entity reports the same
        // name.
        Assert.Equal("HourEntry", container.Resolve<ICalvetroEntity>("HourEntry").EntityName);
    }

    [Fact]
    public void TheHourProjectAndAccountTermsMergeWithoutAClash()
    {
        var provide = typeof(App).GetMethod("ProvideTerms", BindingFlags.Instance | BindingFlags.NonPublic);

        var terms = (Dictionary<string, string>)provide.Invoke(Uninitialized(), null);

        // One key from each of two term sets; both present shows the merge kept entries from each.
        Assert.Equal("Projects", terms["8671"]);
        Assert.Equal("Financial", terms["3426"]);
    }
}
