using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Opportunity.DataSources;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Opportunity.Tests;

[Collection("Forms")]
public class ServerDataTests
{
    /// <summary>The deals of an account manager as the server stand-in serves them.</summary>
    [Fact]
    public async Task TheServersPlainDealsOpenAsOpportunitiesAndItsForecastAsItsRequest()
    {
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } }
        };
        var client = new FakeRestClient { Reply = ServerStandIn.As("mbakker", "harbour2") };
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", client), new TranslationEngine(), new FakeReachability(), null);
        var info = new OpportunityRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 1002 } };
        var navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();
        var list = new OpportunitiesViewModel(new OpportunityRepository(dataSource, info), navigation, new OportunitySettingsDataSource(new MemorySettings())) { Parameter = new OpportunityParameter() };

        list.Attach(null);
        for (int i = 0; i < 200 && list.List.Count == 0; i++) await Task.Delay(10);

        var deals = list.List.SelectMany(g => g).ToDictionary(d => d.Description);
        Assert.True(deals["Solar inverter service"].IsOpportunity);
        Assert.False(deals["Maintenance contract 2027"].IsOpportunity);
        list.TapCommand.Execute(deals["Solar inverter service"]);
        list.TapCommand.Execute(deals["Maintenance contract 2027"]);
        Assert.Equal(new (string, object)[] { ("Opportunity", 3), ("SalesForecast", Guid.Parse("00000000-0000-0000-0008-000000000009")) }, ((RecordingNavigation)(object)navigation).Opened);
    }
}
