/*
 * Checks the menu SelfServiceApplicationInfo builds, by identifier and by default order, for
 * server versions on either side of 259 and for users with and without a social identity. Info
 * replaces the global container and registers a CalendarCache before each build, because BuildMenu
 * resolves ICalendarCache and fills its weeks. Without that registration BuildMenu throws.
 */
using System;
using System.Linq;
using CyveTix.App;
using CyveTix.Models;
using DryIoc;
using TorveDor.Request.Helpers;
using Xunit;

namespace Calvetro.SelfService.Tests;

/// <summary>
/// The menu the self-service app builds for a server version and a user with or without a social
/// identity. These tests set the global container, so they run one after the other.
/// </summary>
[Collection("IoC")]
public class SelfServiceMenuTests
{
    /// <summary>
    /// Each call installs a new container, so a test sees only what this helper registers plus
    /// anything it changes afterwards.
    /// </summary>
    private static SelfServiceApplicationInfo Info(double serverVersion, Guid? socialIdentity)
    {
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ICalendarCache>(new CalendarCache());
        return new SelfServiceApplicationInfo
        {
            ServerInfo = new ServerInfo { ServerVersion = serverVersion },
            UserInfo = new UserInfo { SocialIdentity = socialIdentity }
        };
    }

    [Fact]
    public void BelowServer259TheMenuHasItsSevenBaseEntries()
    {
        var info = Info(258, Guid.NewGuid());
        info.BuildMenu();

        Assert.Equal(new[] { "Workflow", "TimeOff", "SickLeave", "Employees", "Separator1", "Payroll", "PersonalFiles" },
            info.Menu.Select(m => m.Identifier));
        // DefaultOrder runs from 1 to 7 with no gaps, and the separator is counted too.
        Assert.Equal(Enumerable.Range(1, 7), info.Menu.Select(m => m.DefaultOrder));
    }

    [Fact]
    public void FromServer259ASocialUserGetsTimelineAndGroupsOnTop()
    {
        var info = Info(259, Guid.NewGuid());
        info.BuildMenu();

        Assert.Equal(10, info.Menu.Count);
        Assert.Equal(new[] { "TimeLine", "Groups", "Separator2", "Workflow" }, info.Menu.Take(4).Select(m => m.Identifier));
        // Three social entries placed ahead of the seven base entries push the last default order
        // to 10.
        Assert.Equal(10, info.Menu.Last().DefaultOrder);
    }

    [Fact]
    public void AUserWithoutSocialIdentityGetsNoSocialEntries()
    {
        var info = Info(262, null);
        info.BuildMenu();

        Assert.Equal(7, info.Menu.Count);
        Assert.Equal("Workflow", info.Menu[0].Identifier);
    }

    [Fact]
    public void BuildingTwiceDoesNotRepeatEntries()
    {
        var info = Info(259, Guid.NewGuid());
        info.BuildMenu();
        // A second build must replace the entries rather than add to them, so the count stays at
        // 10.
        info.BuildMenu();

        Assert.Equal(10, info.Menu.Count);
    }

    [Fact]
    public void BuildingFillsTheCalendarWeeks()
    {
        var info = Info(258, null);
        info.BuildMenu();

        Assert.NotEmpty(((CalendarCache)IoC.Container.Resolve<ICalendarCache>()).Weeks);
    }

    [Fact]
    public void WithoutACalendarCacheBuildingThrows()
    {
        var info = Info(258, null);
        // Replacing the container after Info drops the ICalendarCache registration.
        IoC.Container = new Container();

        Assert.ThrowsAny<Exception>(() => info.BuildMenu());
    }
}
