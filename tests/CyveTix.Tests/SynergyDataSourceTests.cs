/*
 * Tests SynergyDataSource against a FakeRestClient whose Reply function builds each response body
 * and whose Sent list records each request. The tests cover list paging by skip token, which
 * server error message is chosen, translated login errors, the offline guard, MERGE and DELETE
 * sent as POST, and BaseServiceDataSource reading a bare array under "d". Because xUnit creates
 * the class anew for each test, every test starts with a fresh client, reachability and
 * translation engine.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DataModels;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using Xunit;

namespace CyveTix.Tests;

public class SynergyDataSourceTests
{
    /// <summary>
    /// A minimal entity whose property names match the ID and Description fields in the fake
    /// replies.
    /// </summary>
    public class Item
    {
        public int ID { get; set; }
        public string Description { get; set; }
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeReachability _reachability = new FakeReachability();
    private readonly TranslationEngine _translations = new TranslationEngine();
    private readonly SynergyDataSource _dataSource;

    public SynergyDataSourceTests()
    {
        _dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), _translations, _reachability, null);
    }

    [Fact]
    public async Task ListPagesFollowTheServersSkipToken()
    {
        // The first request has no skiptoken and gets two items plus a __next link. The data
        // source exposes that link's $skiptoken value, 2L, as SkipToken, and the builder puts it
        // into the second URL.
        _client.Reply = request => request.Uri.Query.Contains("skiptoken")
            ? "{\"d\":{\"results\":[{\"ID\":3,\"Description\":\"Third\"}]}}"
            : "{\"d\":{\"results\":[{\"ID\":1,\"Description\":\"First\"},{\"ID\":2,\"Description\":\"Second\"}],"
              + "\"__next\":\"http://127.0.0.1:5080/services/calvetro.entity.rest.svc/Item?$top=2&$skiptoken=2L\"}}";
        var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Item") { Top = 2 };

        var first = await _dataSource.GetListAsync<Item>(builder.Build(), CancellationToken.None);
        builder.SkipToken = _dataSource.SkipToken;
        var next = await _dataSource.GetListAsync<Item>(builder.Build(), CancellationToken.None);

        Assert.Equal(new[] { "First", "Second" }, first.ConvertAll(i => i.Description));
        Assert.Equal("http://127.0.0.1:5080/services/calvetro.entity.rest.svc/Item?$top=2&$skiptoken=2L", _client.Sent[1].Uri.ToString());
        Assert.Equal("Third", Assert.Single(next).Description);
        // The second reply has no __next, so SkipToken becomes empty, which tells the caller there
        // are no more pages.
        Assert.Equal(string.Empty, _dataSource.SkipToken);
    }

    /// <summary>
    /// The deepest message wins: internalexception over innererror over message.value. A body that
    /// isn't JSON falls back to the text "Connection error.".
    /// </summary>
    [Theory]
    [InlineData("{\"error\":{\"message\":{\"value\":\"Top\"},\"innererror\":{\"message\":\"Inner\",\"internalexception\":{\"message\":\"Deepest\"}}}}", "Deepest")]
    [InlineData("{\"error\":{\"message\":{\"value\":\"Top\"},\"innererror\":{\"message\":\"Inner\"}}}", "Inner")]
    [InlineData("{\"error\":{\"message\":{\"value\":\"Top\"}}}", "Top")]
    [InlineData("<html><body>Server Error</body></html>", "Connection error.")]
    public async Task ServerErrorsRaiseConnectionExceptionsWithTheServersMessage(string reply, string message)
    {
        _client.Reply = _ => reply;

        var error = await Assert.ThrowsAsync<CalvetroConnectionException>(() => _dataSource.GetEntityAsync<Item>("Item(1)", true, CancellationToken.None));

        Assert.Equal(message, error.Message);
    }

    [Fact]
    public async Task RefusedCredentialsRaiseTheTranslatedLoginError()
    {
        _translations.AddTerms(new Dictionary<string, string> { { "50403", "Aanmelden is mislukt" } });
        // The thrown text "401 Unauthorized" is replaced by the translation of term 50403 added
        // just above.
        _client.Reply = _ => throw new CalvetroAuthenticationException("401 Unauthorized");

        var error = await Assert.ThrowsAsync<CalvetroAuthenticationException>(() => _dataSource.GetListAsync<Item>("Item", CancellationToken.None));

        Assert.Equal("Aanmelden is mislukt", error.Message);
    }

    [Fact]
    public async Task OfflineCallsRaiseOfflineErrorWithoutSending()
    {
        // With no network the call fails before anything is sent, so Sent stays empty.
        _reachability.Status = NetworkStatus.NotReachable;

        await Assert.ThrowsAsync<CalvetroOfflineException>(() => _dataSource.PostAsync<Item>("Item", "{}", CancellationToken.None));

        Assert.Empty(_client.Sent);
    }

    [Fact]
    public async Task MergeAndDeleteAreTunnelledThroughPost()
    {
        // An empty reply is enough for both calls; DeleteAsync reports true for it.
        _client.Reply = _ => string.Empty;

        await _dataSource.MergeAsync("services/calvetro.entity.rest.svc/Item(1)", "{\"Description\":\"New\"}", CancellationToken.None);
        var deleted = await _dataSource.DeleteAsync("services/calvetro.entity.rest.svc/Item(1)", CancellationToken.None);

        Assert.True(deleted);
        Assert.All(_client.Sent, request => Assert.Equal("POST", request.Method));
        // The relative path with no leading slash is joined to the base address with a single
        // slash.
        Assert.All(_client.Sent, request => Assert.Equal("http://127.0.0.1:5080/services/calvetro.entity.rest.svc/Item(1)", request.Uri.ToString()));
        Assert.Equal("MERGE", _client.Sent[0].Headers["X-HTTP-METHOD"]);
        Assert.Equal("{\"Description\":\"New\"}", _client.Sent[0].Body);
        Assert.Equal("DELETE", _client.Sent[1].Headers["X-HTTP-Method"]);
        // The delete carries no body; only the tunnelled method header tells it apart from the
        // merge.
        Assert.Null(_client.Sent[1].Body);
    }

    [Fact]
    public async Task ReplyWhoseDataIsTheListItselfIsRead()
    {
        // Here "d" holds the array itself instead of an object with a "results" array.
        _client.Reply = _ => "{\"d\":[{\"ID\":1,\"Description\":\"Only\"}]}";
        var dataSource = new BaseServiceDataSource(new FakeConnection("http://127.0.0.1:5080", _client), _translations, _reachability);

        var items = await dataSource.GetList<Item>("api/items", CancellationToken.None);

        Assert.Equal("Only", Assert.Single(items).Description);
    }
}
