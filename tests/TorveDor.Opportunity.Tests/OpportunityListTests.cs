/*
 * Tests the opportunity list against a recording REST client and a navigation proxy that logs
 * entity opens, page visits and popups. The list is attached, then polled until its groups appear,
 * and the first query's sort, the month grouping, the row flags and the navigation a tapped
 * forecast causes are checked. RecordingNavigation is also shared with the card and lost-deal
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Opportunity.Tests;

/// <summary>
/// Records the entities the screens open.
/// </summary>
public class RecordingNavigation : DispatchProxy
{
    /// <summary>
    /// Each NavigateToEntity call adds its entity name and key.
    /// </summary>
    public List<(string Entity, object Key)> Opened { get; } = new List<(string, object)>();

    public List<object> Shown { get; } = new List<object>();

    /// <summary>
    /// Each NavigateTo call with a Type first and at least two arguments adds the type and the
    /// second argument.
    /// </summary>
    public List<(Type Target, object Parameter)> Visited { get; } = new List<(Type, object)>();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (targetMethod.Name == "NavigateToEntity")
            Opened.Add(((string)args[0], args[1]));
        if (targetMethod.Name == "NavigateTo" && args.Length > 1 && args[0] is Type target)
            Visited.Add((target, args[1]));
        // Each flyout or popup adds its first argument, which the lost-deal test reads as the
        // browser being shown.
        if (targetMethod.Name == "ShowFlyout" || targetMethod.Name == "ShowPopUp")
            Shown.Add(args[0]);
        // Task-returning members get a completed task, and all others get null.
        return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }
}

[Collection("Forms")]
public class OpportunityListTests
{
    [Fact]
    public async Task MyDealsAreGroupedByCloseMonthAndATappedForecastOpensItsRequest()
    {
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } }
        };
        // The reply is the same for every request: one deal with a close date and one forecast
        // without one.
        var client = new FakeRestClient { Reply = _ => OpportunityRepositoryTests.TwoRows };
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", client), new TranslationEngine(), new FakeReachability(), null);
        var info = new OpportunityRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 42 } };
        // Settings start empty, so the list falls back to sorting by close date and stores that
        // choice.
        var settings = new OportunitySettingsDataSource(new MemorySettings());
        var navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();
        var list = new OpportunitiesViewModel(new OpportunityRepository(dataSource, info), navigation, settings) { Parameter = new OpportunityParameter() };

        list.Attach(null);
        // Polls for up to 50 × 10 ms until the first group appears.
        for (int i = 0; i < 50 && list.List.Count == 0; i++) await Task.Delay(10);

        Assert.Equal(SortingOption.OpportunityCloseDate, settings.OpportunitiesSortingOption);
        Assert.Contains("$orderby=PlannedEndDate desc", Uri.UnescapeDataString(client.Sent.Single().Uri.ToString()));
        // Both rows arrive in one short reply, so the list has already ended.
        Assert.True(list.IsEndOfList);
        // Groups are headed by month and year, and the undated forecast falls into a trailing "No
        // Date" group.
        Assert.Equal(new[] { new DateTime(2026, 6, 10).ToString("MMMM yyyy"), "No Date" }, list.List.Select(g => g.GroupHeader));
        var deal = list.List[0].Single();
        Assert.True(deal.IsOpportunity);
        Assert.True(deal.AccountVisible);
        Assert.Equal("EUR " + 1250.5.ToString("F2"), deal.Amount);
        var forecast = list.List[1].Single();
        Assert.False(forecast.IsOpportunity);

        // Tapping a forecast opens the SalesForecast entity keyed by its request id.
        list.TapCommand.Execute(forecast);

        var (entity, key) = Assert.Single(((RecordingNavigation)(object)navigation).Opened);
        Assert.Equal("SalesForecast", entity);
        Assert.Equal(forecast.RequestId, key);
    }
}
