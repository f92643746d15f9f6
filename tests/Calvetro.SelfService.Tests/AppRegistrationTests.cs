/*
 * Checks the self service app's registrations, which RegisterDependencies makes when run by
 * reflection on an App created without its constructor. The full menu, built for a user with a
 * social identity, must hold eight screens that all resolve from that container. The calendar
 * cache must resolve to its concrete type. The app's own screens and document repository must be
 * registered, while IDisposable must not be.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Calvetro.SelfService.Repositories;
using Calvetro.SelfService.ViewModels;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Models;
using DryIoc;
using TorveDor.Request.Helpers;
using Xunit;

namespace Calvetro.SelfService.Tests;

/// <summary>
/// Runs the app's RegisterDependencies on a fresh container (the App is created without its
/// constructor, which needs a running Forms host) and checks that every screen of the full menu
/// can be found.
/// </summary>
[Collection("IoC")]
public class AppRegistrationTests
{
    /// <summary>
    /// Shared setup: a new container filled only by the app's registrations, so each test starts
    /// from a clean container.
    /// </summary>
    private static Container Registered()
    {
        var container = new Container();
        var app = (App)RuntimeHelpers.GetUninitializedObject(typeof(App));
        var register = typeof(App).GetMethod("RegisterDependencies", BindingFlags.Instance | BindingFlags.NonPublic);
        register.Invoke(app, new object[] { new DependencyRegistrator(container, new NavigationService()) });
        return container;
    }

    [Fact]
    public void EveryScreenOfTheFullMenuIsRegistered()
    {
        var container = Registered();
        IoC.Container = new Container();
        // A calendar cache is placed in the static container before the menu is built; the
        // registration container is checked separately.
        IoC.Container.RegisterInstance<ICalendarCache>(new CalendarCache());
        var info = new SelfServiceApplicationInfo
        {
            ServerInfo = new ServerInfo { ServerVersion = 262 },
            UserInfo = new UserInfo { SocialIdentity = Guid.NewGuid() }
        };
        info.BuildMenu();

        var screens = info.Menu.OfType<NavigationMenuItem>().Select(m => m.ViewModelType).ToList();
        // The count fixes the full menu at eight screens, so any added or removed item fails here
        // before the registration check runs.
        Assert.Equal(8, screens.Count);
        Assert.All(screens, type => Assert.True(container.IsRegistered(type, null), type.Name));
    }

    [Fact]
    public void TheCalendarCacheThatBuildMenuResolvesIsRegisteredOnce()
    {
        var container = Registered();

        // Resolve throws if the interface has no registration, and IsType fails if it maps to
        // anything other than CalendarCache.
        Assert.IsType<CalendarCache>(container.Resolve<ICalendarCache>());
    }

    [Fact]
    public void TheOwnScreensAndTheirRepositoryAreRegistered()
    {
        var container = Registered();

        Assert.True(container.IsRegistered<IPayrollListViewModel>());
        Assert.True(container.IsRegistered<IPersonalFilesViewModel>());
        Assert.True(container.IsRegistered<IESSDocumentRepository>());
        // IDisposable must not be registered as a service in its own right.
        Assert.False(container.IsRegistered<IDisposable>());
    }
}
