/*
 * Builds the app's dependency registrations by reflection on an App made without running its
 * constructor. It then builds the field service menu with the hour module added and checks the
 * item order, and that every navigation screen resolves from the registration container. A second
 * test calls the private term provider and reads one key from each merged term set. Both tests
 * replace the static IoC container, so they sit in the "IoC" collection and never run alongside
 * the other tests there.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Calvetro.FieldService.Repositories;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using DryIoc;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// Runs the app's RegisterDependencies on a fresh container (the App is created without its
/// constructor, which needs a running Forms host) and checks the menu it builds against it.
/// </summary>
[Collection("IoC")]
public class AppRegistrationTests
{
    [Fact]
    public async Task WithTheHourModuleItsOverviewStandsBeforeTheConflictListAndEveryScreenIsRegistered()
    {
        var container = new Container();
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        // RegisterDependencies is non-public, so it is found by reflection. The registrator wraps
        // the local container rather than IoC.Container, and the IsRegistered checks below read
        // that local container.
        var register = typeof(App).GetMethod("RegisterDependencies", BindingFlags.Instance | BindingFlags.NonPublic);
        register.Invoke(app, new object[] { new DependencyRegistrator(container, new NavigationService()) });
        var stores = await FieldServiceStores.Create();
        var info = stores.Info;
        // Adding this module code to the server's module list is what places the hour overview
        // item between the document list and the conflict list in the expected order.
        info.ServerInfo.CSModules.Add("ZALREZO");
        // The settings, app info and work repository go into a fresh static container before
        // BuildMenu runs; this container is separate from the one checked for screen
        // registrations.
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ICoreSettings>(stores.SettingsDataSource);
        IoC.Container.RegisterInstance<IApplicationInfo>(info);
        IoC.Container.RegisterInstance<IWorkRepository>(stores.Work);

        info.BuildMenu();

        Assert.Equal(new[] { "LocalSwitch", "Separator1", "ServiceList", "Workflow", "DocumentList", "ZALREZOHourOverview", "ConflictList", "Separator2", "MasterData", "Requests" },
            info.Menu.Select(m => m.Identifier));
        var screens = info.Menu.OfType<NavigationMenuItem>().Select(m => m.ViewModelType).ToList();
        // Only NavigationMenuItem entries carry a screen type, so separators drop out; the type
        // name becomes the failure message.
        Assert.All(screens, type => Assert.True(container.IsRegistered(type, null), type.Name));
    }

    [Fact]
    public void TheServiceTermsAndTheHourModulesTermsMergeWithoutAClash()
    {
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        var provide = typeof(App).GetMethod("ProvideTerms", BindingFlags.Instance | BindingFlags.NonPublic);

        // ProvideTerms takes no arguments, hence the null; the cast holds because it returns a
        // string dictionary.
        var terms = (Dictionary<string, string>)provide.Invoke(app, null);

        Assert.Equal("Service List", terms["40910"]);
        Assert.Equal("Break 1", terms["219725"]);
    }
}
