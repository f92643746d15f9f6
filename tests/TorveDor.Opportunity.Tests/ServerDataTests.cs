/*
 * Runs the opportunity list, card and request tabs against server data served by ServerStandIn.As
 * for one user, instead of hand-written rows. Each view model gets real repositories over one
 * shared SynergyDataSource and a recording navigation proxy. Tests attach a screen, poll until
 * loading ends, then assert on what it shows or opens.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Employee.Repositories;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using TorveDor.Request.Repositories;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Opportunity.Tests;

[Collection("Forms")]
public class ServerDataTests
{
    /// <summary>
    /// Every request is answered by ServerStandIn.As for the given user, so all tests here see the
    /// same server data.
    /// </summary>
    private readonly FakeRestClient _client = new FakeRestClient { Reply = ServerStandIn.As("mbakker", "harbour2") };
    private readonly INavigationService _navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();
    /// <summary>
    /// ResourceId 1002 is the user whose deals the server data holds.
    /// </summary>
    private readonly OpportunityRepositoryTests.TestApplicationInfo _info = new OpportunityRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 1002 } };
    private readonly SynergyDataSource _dataSource;

    /// <summary>An account manager's deals as the server stand-in serves them.</summary>
    public ServerDataTests()
    {
        // The colour keys are in addition to the ones OpportunityScreensTests sets up.
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 },
                { "GreenMedium", Color.Green }, { "RedMedium", Color.Red }, { "BlueMedium", Color.Blue } }
        };
        _dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
    }

    [Fact]
    public async Task TheServersPlainDealsOpenAsOpportunitiesAndItsForecastAsItsRequest()
    {
        var (dataSource, info, navigation) = (_dataSource, _info, _navigation);
        var list = new OpportunitiesViewModel(new OpportunityRepository(dataSource, info), navigation, new OportunitySettingsDataSource(new MemorySettings())) { Parameter = new OpportunityParameter() };

        list.Attach(null);
        // Waits up to 200 × 10 ms for the grouped list to fill after Attach.
        for (int i = 0; i < 200 && list.List.Count == 0; i++) await Task.Delay(10);

        // Flattens the groups and keys rows by Description. ToDictionary throws if two deals share
        // a description.
        var deals = list.List.SelectMany(g => g).ToDictionary(d => d.Description);
        Assert.True(deals["Solar inverter service"].IsOpportunity);
        Assert.False(deals["Maintenance contract 2027"].IsOpportunity);
        list.TapCommand.Execute(deals["Solar inverter service"]);
        list.TapCommand.Execute(deals["Maintenance contract 2027"]);
        // A plain deal opens "Opportunity" with its int ID. The forecast row opens "SalesForecast"
        // with its Guid. Opened keeps calls in order.
        Assert.Equal(new (string, object)[] { ("Opportunity", 3), ("SalesForecast", Guid.Parse("00000000-0000-0000-0008-000000000009")) }, ((RecordingNavigation)(object)navigation).Opened);
    }

    [Fact]
    public async Task ADealsCardShowsItsActiveRequestOrNoneWithoutAnError()
    {
        // Builds a card with real repositories for the given deal ID, attaches it, and waits until
        // IsLoading clears, for at most 200 × 10 ms.
        async Task<OpportunityCardViewModel> Open(int id)
        {
            var card = new OpportunityCardViewModel(new OpportunityRepository(_dataSource, _info), _navigation, new EmployeeRepository(_info, _dataSource, null, null),
                new CRMRequestRepository(_dataSource, new RequestRepository(_dataSource, null, _info)), _info, new OpportunityContactRepository(_dataSource)) { Parameter = id };
            card.Attach(null);
            for (int i = 0; i < 200 && card.IsLoading; i++) await Task.Delay(10);
            return card;
        }

        var forecast = await Open(1);
        var plain = await Open(3);

        // Deal 1 has an active request, so the request tile is enabled. Deal 3 has none, so the
        // tile is disabled, and loading still finishes.
        Assert.Equal(("Maintenance contract 2027", true), (forecast.Titlebar.Title, forecast.RequestEnabled));
        Assert.Equal(("Solar inverter service", false), (plain.Titlebar.Title, plain.RequestEnabled));
    }

    [Fact]
    public async Task ADealsHistoryAndRequestsTabsListOnlyTheRequestsLinkedToIt()
    {
        // The second constructor argument is null, because the two calls below read only through
        // the data source.
        var requests = new CRMRequestRepository(_dataSource, null);

        Assert.Equal(new[] { "Maintenance contract 2027" }, (await requests.GetOpportunityLogRequests(1)).Select(r => r.Description));
        Assert.Equal(new[] { "Solar inverter service - lead" }, (await requests.GetOpportunityLogRequests(3)).Select(r => r.Description));
        Assert.Equal(new[] { "Site visit Polder Energy" }, (await requests.GetOpportunityRequestsAsync(3)).Select(r => r.Description));
    }
}
