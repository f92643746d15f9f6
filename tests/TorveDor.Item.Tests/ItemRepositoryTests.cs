/*
 * Runs the item repository over the real data source against a recording REST client, checking the
 * query URIs it builds and the items it maps from OData-style replies. Each test sets one reply
 * function that answers every request. Paging is checked by sending a follow-up call after a reply
 * that carries a next link, then looking at each recorded request in order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Tests;
using TorveDor.Item.Repositories;
using Xunit;

namespace TorveDor.Item.Tests;

/// <summary>
/// The item repository's queries against the server's entity service, through the real data
/// source, and the items it makes of the replies.
/// </summary>
public class ItemRepositoryTests
{
    /// <summary>
    /// Records each sent request in Sent and answers it through Reply.
    /// </summary>
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeConnection _connection;
    private readonly ItemRepository _repository;

    public ItemRepositoryTests()
    {
        // The token starts non-empty so that the search test can see it cleared.
        _connection = new FakeConnection("http://127.0.0.1:5080", _client) { AccessToken = "token" };
        var dataSource = new SynergyDataSource(_connection, new TranslationEngine(), new FakeReachability(), null);
        _repository = new ItemRepository(dataSource, _connection);
    }

    /// <summary>
    /// Builds a reply with a "d" object holding a results array and, when given, a "__next" link.
    /// Page("") gives {"d":{"results":[]}}.
    /// </summary>
    private static string Page(string rows, string next = null) =>
        "{\"d\":{\"results\":[" + rows + "]" + (next == null ? "" : ",\"__next\":\"" + next + "\"") + "}}";

    /// <summary>
    /// The query is unescaped so that the asserts can match quotes, spaces and dollar signs
    /// literally.
    /// </summary>
    private string SentQuery(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task Search_DoublesQuotes_ClearsTheAccessToken_AndTheNextPageContinuesWithTheSkipToken()
    {
        // The next link carries $skiptoken='B-1', and the follow-up call must reuse it.
        _client.Reply = _ => Page("{\"ItemCode\":\"B-1\",\"CountrySpecificDescription\":\"O'Neil bolt\",\"CountrySpecificNote\":\"zinc\",\"CompanyCode\":\"100\"}",
            "http://127.0.0.1:5080/services/calvetro.entity.rest.svc/Item?$skiptoken='B-1'");

        var found = await _repository.GetItems("O'Neil");
        await _repository.GetNextItems("O'Neil");

        var first = SentQuery(0);
        Assert.Contains("/services/calvetro.entity.rest.svc/Item?", first);
        // The apostrophe is doubled inside the quoted literal, so O'Neil becomes 'O''Neil'.
        Assert.Contains("substringof('O''Neil', CountrySpecificDescription)", first);
        Assert.Contains("$top=20", first);
        Assert.DoesNotContain("$skiptoken", first);
        Assert.Contains("$skiptoken='B-1'", SentQuery(1));
        // After the search the connection's access token is left empty.
        Assert.Equal(string.Empty, _connection.AccessToken);
        var item = Assert.Single(found);
        Assert.Equal(("B-1", "O'Neil bolt", "zinc", "100"), (item.ItemCode, item.Description, item.Note, item.CompanyCode));
    }

    [Fact]
    public async Task RecentItems_TakeTheVisitDateAsCreatedDate_AndANewFirstPageSendsNoSkipToken()
    {
        // DateVisited should land in CreatedDate.
        _client.Reply = _ => Page("{\"ItemCode\":\"A-7\",\"Description\":\"Anchor\",\"DateVisited\":\"2026-03-04T00:00:00\"}",
            "http://127.0.0.1:5080/x?$skiptoken=7L");

        var recent = await _repository.GetRecentItems();
        await _repository.GetRecentNextItems();
        // A fresh first page must drop the stored skip token, so the third request has none.
        await _repository.GetRecentItems();

        Assert.Contains("/RecentItemList?", SentQuery(0));
        Assert.Contains("$top=20", SentQuery(0));
        Assert.Contains("$skiptoken=7L", SentQuery(1));
        Assert.DoesNotContain("$skiptoken", SentQuery(2));
        var item = Assert.Single(recent);
        Assert.Equal(("A-7", "Anchor", new DateTime(2026, 3, 4)), (item.ItemCode, item.Description, item.CreatedDate));
    }

    [Fact]
    public async Task ItemByCode_FillsTheCardsFields_AndIsNullWhenNoItemMatches()
    {
        // The reply depends on the URI: a query for "NONE" gets an empty results array.
        _client.Reply = request => request.Uri.ToString().Contains("NONE")
            ? Page("")
            : Page("{\"ItemCode\":\"P-2\",\"CountrySpecificDescription\":\"Pump\",\"CountrySpecificNote\":\"heavy\",\"TextDescription\":\"long text\"," +
                   "\"SalesPrice\":12.5,\"SalesCurrency\":\"EUR\",\"OwnerPersonName\":\"Dee\",\"PictureFilename\":\"p2.png\"}");

        var item = await _repository.GetItemByCode("P-2");
        var none = await _repository.GetItemByCode("NONE");

        Assert.Contains("ItemCode eq 'P-2'", SentQuery(0));
        Assert.Equal(("P-2", "Pump", "heavy", "long text"), (item.ItemCode, item.Description, item.Note, item.TextDescription));
        Assert.Equal((12.5, "EUR", "Dee", "p2.png"), (item.SalesPrice, item.SalesCurrency, item.OwnerPersonName, item.PictureFilename));
        // An empty results array gives null and not an empty item.
        Assert.Null(none);
    }

    [Fact]
    public async Task OpeningAnItem_IsLoggedWithItsCode()
    {
        _client.Reply = _ => "{\"d\":{}}";

        // RegisterItemOpened returns nothing, so the test waits briefly for its request to reach
        // the client.
        _repository.RegisterItemOpened("P-2");
        await Task.Delay(50);

        var sent = Assert.Single(_client.Sent);
        Assert.Contains("CreateBacoAppLog_Process", sent.Uri.ToString());
        // The log body names the entity as ItemCode with the opened code as its value.
        Assert.Contains("\"Entity\":\"ItemCode\", \"Value\":\"P-2\"", sent.Body);
    }
}
