/*
 * Tests the account data source's post to the account flow service. A fake REST client records
 * each request and returns a scripted JSON reply. The method name is appended to the flow service
 * path, the body is sent unchanged, and the first object in the reply's "d.results" array is
 * deserialised into the requested type. Reachability is a shared field, so a test can mark the
 * network unreachable before calling.
 */
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Tests;
using TorveDor.Account.DataSources;
using Xunit;

namespace TorveDor.Account.Tests;

public class AccountDataSourceTests
{
    /// <summary>
    /// Only Name is mapped, which is enough to tell which result came back.
    /// </summary>
    public class Result
    {
        public string Name { get; set; }
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeReachability _reachability = new FakeReachability();
    private readonly AccountDataSource _dataSource;

    public AccountDataSourceTests()
    {
        _dataSource = new AccountDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), _reachability, null);
    }

    [Fact]
    public async Task AccountFlowCallsPostToTheAccountFlowServiceAndGiveTheFirstResult()
    {
        // Two results are returned. Only the first, "Save", should be handed back.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"Name\":\"Save\"},{\"Name\":\"Delete\"}]}}";

        var result = await _dataSource.AccountPostAsync<Result>("RetrieveAll", "{\"InputMessage\":{}}", CancellationToken.None);

        var sent = Assert.Single(_client.Sent);
        Assert.Equal("http://127.0.0.1:5080/services/calvetro.accountflow.rest.svc/RetrieveAll", sent.Uri.ToString());
        Assert.Equal("{\"InputMessage\":{}}", sent.Body);
        Assert.Equal("Save", result.Name);
    }

    [Fact]
    public async Task OfflineFlowCallsFailWithoutSending()
    {
        // With no network, the call fails before anything is sent, so the client's record stays
        // empty.
        _reachability.Status = NetworkStatus.NotReachable;

        await Assert.ThrowsAsync<CalvetroOfflineException>(() => _dataSource.AccountPostAsync<Result>("OpenNew", "{}", CancellationToken.None));

        Assert.Empty(_client.Sent);
    }
}
