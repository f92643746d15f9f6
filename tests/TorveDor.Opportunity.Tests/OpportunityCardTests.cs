/*
 * Checks that an opportunity card fills its title, amount, contact and command visibility from a
 * loaded deal, and that its tabs navigate with the right parameters. OpenCard starts Forms with
 * the resource keys the card's views look up. It then builds a FakeRestClient whose reply depends
 * on the URL: an Opportunity query gets one deal, an OpportunityContact query gets one main
 * contact, and anything else gets an empty result list. Real repositories are wired over a
 * SynergyDataSource on that client. OpenCard then attaches the card and polls until loading ends.
 * The tab tests read the Visited list of the RecordingNavigation proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveTix.App;
using CyveTix.App.Models;
using DryIoc;
using TorveDor.Opportunity.Models;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Employee.Repositories;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Opportunity.Tests;

[Collection("Forms")]
public class OpportunityCardTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test starts with an empty
    /// navigation record.
    /// </summary>
    private readonly INavigationService _navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();
    private FakeRestClient _client;
    private SynergyDataSource _dataSource;

    private async Task<OpportunityCardViewModel> OpenCard(string dealStatus, List<MonitorItem> tabs = null, string accountId = "00000000-0000-0000-0001-000000000001")
    {
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 },
                { "GreenMedium", Color.Green }, { "RedMedium", Color.Red }, { "BlueMedium", Color.Blue } }
        };
        // The client is kept both as a local and in _client, because the documents test later
        // clears and reads the requests it sent.
        var client = _client = new FakeRestClient
        {
            Reply = sent => sent.Uri.ToString().Contains("/Opportunity?")
                ? "{\"d\":{\"results\":[{\"ID\":7,\"Description\":\"Fleet renewal\",\"StageDescription\":\"Offer\",\"Currency\":\"EUR\",\"PlannedAmountFC\":1250.5,\"AccountID\":\"" + accountId + "\",\"AccountName\":\"Groot BV\",\"DealStatus\":\"" + dealStatus + "\"}]}}"
                : sent.Uri.ToString().Contains("/OpportunityContact?")
                    ? "{\"d\":{\"results\":[{\"ContactID\":\"00000000-0000-0000-0002-000000000001\",\"ContactFullName\":\"Anna Groot\",\"RoleDescription\":\"\",\"MainContact\":true}]}}"
                    : "{\"d\":{\"results\":[]}}"
        };
        var connection = new FakeConnection("http://127.0.0.1:5080", client);
        var dataSource = _dataSource = new SynergyDataSource(connection, new TranslationEngine(), new FakeReachability(), null);
        var info = new OpportunityRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 42 } };
        var card = new OpportunityCardViewModel(new OpportunityRepository(dataSource, info), _navigation,
            new EmployeeRepository(info, dataSource, null, connection), new CRMRequestRepository(dataSource, null), info, new OpportunityContactRepository(dataSource)) { Parameter = 7, MonitorItems = tabs };
        card.Attach(null);
        // Attach starts the load. This loop waits at most about 100 × 10 ms for IsLoading to turn
        // false, and the first test asserts that it did.
        for (int i = 0; i < 100 && card.IsLoading; i++) await Task.Delay(10);
        return card;
    }

    [Fact]
    public async Task AnOpenDealCanBeEditedOrLostAndShowsItsAmountAndMainContact()
    {
        // With status "U" the card offers both Edit and Lost, and shows the request button but
        // leaves it disabled.
        var card = await OpenCard("U");

        Assert.False(card.IsLoading);
        Assert.Equal("Fleet renewal", card.Titlebar.Title);
        // The expected amount is built with the same F2 format under the current culture, so the
        // check holds on any machine: for example, "EUR 1250.50".
        Assert.Equal("EUR " + 1250.5.ToString("F2"), card.Amount);
        Assert.True(card.EditCommandVisible);
        Assert.True(card.LostCommandVisible);
        Assert.True(card.RequestVisible);
        Assert.False(card.RequestEnabled);
        Assert.True(card.AccountVisible);
        Assert.Equal("Anna Groot", card.ContactName);
        Assert.Equal("Contact", card.ContactSubTitle);
    }

    [Fact]
    public async Task AWonDealIsNoLongerEditableAndHidesItsRequest()
    {
        // A lowercase "w" still yields "Won", so the card does not require the upper-case letter.
        var card = await OpenCard("w");

        Assert.Equal("Won", card.StatusLabel);
        Assert.False(card.EditCommandVisible);
        Assert.True(card.LostCommandVisible);
        Assert.False(card.RequestVisible);
    }

    [Fact]
    public async Task TheRequestsTabOfADealWithoutAnAccountOpensWithNoAccount()
    {
        var container = new Container();
        OpportunityModule.Register(new DependencyRegistrator(container, new NavigationService()));
        // An empty account id makes the deal row's AccountID blank, and the requests tab then
        // passes Guid.Empty as its account.
        var card = await OpenCard("U", container.Resolve<ICalvetroEntity>("Opportunity").CardConfiguration.MonitorItems, "");

        card.MonitorTapCommand.Execute(card.MonitorCells.Single(c => c.Item.Identifier == "OpportunityRequests"));

        // Assert.Single also proves that the tap caused exactly one navigation.
        var (target, parameter) = Assert.Single(((RecordingNavigation)(object)_navigation).Visited);
        Assert.Equal(typeof(IOpportunityRequestListViewModel), target);
        Assert.Equal(Guid.Empty, Assert.IsType<OpportunityRequestsMonitorItem>(parameter).AccountId);
    }

    [Fact]
    public async Task TheDocumentsTabOpensWithThisOpportunityAndListsItsDocuments()
    {
        var container = new Container();
        OpportunityModule.Register(new DependencyRegistrator(container, new NavigationService()));
        var card = await OpenCard("U", container.Resolve<ICalvetroEntity>("Opportunity").CardConfiguration.MonitorItems);

        card.MonitorTapCommand.Execute(card.MonitorCells.Single(c => c.Item.Identifier == "OpportunityDocuments"));

        var (target, parameter) = Assert.Single(((RecordingNavigation)(object)_navigation).Visited);
        Assert.Equal(typeof(IOpportunityDocumentListViewModel), target);
        var tab = Assert.IsType<OpportunityDocumentsMonitorItem>(parameter);
        Assert.Equal(7, tab.OpportunityId);
        Assert.Equal("Fleet renewal", tab.OpportunityDescription);

        // Requests from the card's own load are cleared, so Single below sees only the document
        // list's query.
        _client.Sent.Clear();
        // The document list view model is resolved from the container, so the data source and
        // navigation it needs are registered first.
        container.RegisterInstance<ISynergyDataSource>(_dataSource);
        container.RegisterInstance(_navigation);
        var documents = Assert.IsType<OpportunityDocumentListViewModel>(container.Resolve<IOpportunityDocumentListViewModel>());
        documents.Parameter = tab;
        documents.Attach(null);
        // This loop waits at most about 50 × 10 ms for the document list to send its first
        // request.
        for (int i = 0; i < 50 && _client.Sent.Count == 0; i++) await Task.Delay(10);

        // The URL is unescaped so that the OData filter text can be matched as written.
        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString());
        Assert.Contains("/services/calvetro.entity.rest.svc/Document", query);
        Assert.Contains("OpportunityID eq 7", query);
    }
}
