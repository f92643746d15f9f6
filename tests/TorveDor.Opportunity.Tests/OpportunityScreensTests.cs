/*
 * Checks the opportunity module's registrations, the won/lost list and saving an edit. Each screen
 * runs against an OpportunityRepository over a FakeRestClient that answers every call with
 * OpportunityRepositoryTests.TwoRows unless a test changes Reply. The constructor starts Forms,
 * sets the theme keys, and builds the repository. Each test gets its own client, so _client.Sent
 * holds only that test's requests. InvariantLocale gives any ILocale consumer the invariant
 * culture, which fixes the formatting the edit test checks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Tests;
using DryIoc;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Opportunity.Tests;

public class InvariantLocale : ILocale
{
    public CultureInfo GetLocale() => CultureInfo.InvariantCulture;
}

[Collection("Forms")]
public class OpportunityScreensTests
{
    private readonly FakeRestClient _client = new FakeRestClient { Reply = _ => OpportunityRepositoryTests.TwoRows };
    private readonly OpportunityRepository _repository;
    private readonly INavigationService _navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();

    public OpportunityScreensTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } }
        };
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new OpportunityRepository(dataSource, new OpportunityRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 42 } });
    }

    /// <summary>
    /// Casts the navigation proxy back to its recorder so tests can read what was opened.
    /// </summary>
    private RecordingNavigation Recorded => (RecordingNavigation)(object)_navigation;

    [Fact]
    public void TheModuleRegistersTheCardsAndEveryTabTheyOpen()
    {
        var container = new Container();
        OpportunityModule.Register(new DependencyRegistrator(container, new NavigationService()));

        var card = container.Resolve<ICalvetroEntity>("Opportunity").CardConfiguration;
        Assert.Equal(typeof(IOpportunityCardViewModel), card.Interface);
        // The tabs must be registered in this order: contacts, documents, requests.
        Assert.Equal(new[] { "OpportunityContacts", "OpportunityDocuments", "OpportunityRequests" }, card.MonitorItems.Select(m => m.Identifier));
        // A MonitorItem for the card's own interface is appended, so one Assert.All checks that
        // the card and every tab view model can be resolved. The identifier serves as the failure
        // message.
        Assert.All(card.MonitorItems.Append(new MonitorItem { ViewModelType = card.Interface }), m => Assert.True(container.IsRegistered(m.ViewModelType, null), m.Identifier));
        Assert.Equal(typeof(ISalesForecastViewModel), container.Resolve<ICalvetroEntity>("SalesForecast").CardConfiguration.Interface);
        Assert.All(new[] { typeof(IOpportunitiesViewModel), typeof(IOpportunityWonLostViewModel), typeof(IEditOpportunityViewModel), typeof(IOpportunityLostViewModel), typeof(IOpportunityLostBrowserViewModel), typeof(ISalesForecastViewModel) },
            t => Assert.True(container.IsRegistered(t, null), t.Name));
    }

    [Fact]
    public async Task AnAccountsWonLostListStartsWithItsOpenDealsAndOpensARequestRowAsARequest()
    {
        var accountId = Guid.NewGuid();
        // With an account in the parameter, the list queries that account's open deals, and its
        // rows hide the account.
        var list = new OpportunityWonLostViewModel(_navigation, _repository) { Parameter = new OpportunitiesMonitorItem { AccountId = accountId } };

        list.Attach(null);
        // This loop waits at most about 50 × 10 ms for the two rows to arrive.
        for (int i = 0; i < 50 && list.List.Count == 0; i++) await Task.Delay(10);

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString());
        Assert.Contains("AccountID eq guid'" + accountId + "'", query);
        Assert.Contains("DealStatus eq 'U'", query);
        Assert.Equal(2, list.List.Count);
        Assert.False(list.List[0].AccountVisible);

        // Tapping the second row opens the entity "Request" keyed by that row's RequestId, not the
        // opportunity.
        list.TapCommand.Execute(list.List[1]);

        var (entity, key) = Assert.Single(Recorded.Opened);
        Assert.Equal("Request", entity);
        Assert.Equal(list.List[1].RequestId, key);
    }

    [Fact]
    public async Task AWonLostListOpenedWithoutAParameterListsTheDealsOfNoAccount()
    {
        // Without a parameter, the query filters on "OwnerID eq 0", and the rows show their
        // account.
        var list = new OpportunityWonLostViewModel(_navigation, _repository);

        list.Attach(null);
        for (int i = 0; i < 50 && list.List.Count == 0; i++) await Task.Delay(10);

        Assert.Contains("OwnerID eq 0", Uri.UnescapeDataString(Assert.Single(_client.Sent).Uri.ToString()));
        Assert.Equal(2, list.List.Count);
        Assert.True(list.List[0].AccountVisible);
    }

    [Fact]
    public async Task SavingAnEditSendsTheNewValuesAndTellsTheOtherScreensToReload()
    {
        // A fresh container holds only the locale, so the edit screen's culture does not depend on
        // earlier tests.
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ILocale>(new InvariantLocale());
        // The save's reply is empty, and the test needs nothing back from it.
        _client.Reply = _ => "";
        var opportunity = new Models.Opportunity { Id = 7, Description = "Fleet renewal", Currency = "EUR", PlannedAmountFC = 1000, PlannedEndDate = new DateTime(2026, 6, 30) };
        var edit = new EditOpportunityViewModel(_repository, _navigation, null) { Parameter = opportunity };
        var reloaded = false;
        // The edit screen announces a successful save with the "OpportunityRefresh" message, and
        // this test waits for it. Unsubscribing in finally keeps the handler from outliving the
        // test even when a step throws.
        MessagingCenter.Subscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh", _ => reloaded = true);
        try
        {
            edit.Attach(null);
            edit.Description = "Fleet renewal 2027";
            edit.SaveCommand.Execute(null);
            for (int i = 0; i < 50 && !reloaded; i++) await Task.Delay(10);
        }
        finally
        {
            MessagingCenter.Unsubscribe<IEditOpportunityViewModel>(this, "OpportunityRefresh");
        }

        Assert.True(reloaded);
        var sent = _client.Sent.Single();
        Assert.Contains("Opportunity(7)", sent.Uri.ToString());
        Assert.Contains("'Description': 'Fleet renewal 2027'", sent.Body);
        // Unchanged values such as the amount are still sent with the edited description.
        Assert.Contains("'PlannedAmountFC': 1000,", sent.Body);
        Assert.Contains("'PlannedEndDate': '2026-06-30'", sent.Body);
    }
}
