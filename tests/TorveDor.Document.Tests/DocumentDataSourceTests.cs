/*
 * Checks the document data source's POST path over a recording REST client: where the request
 * goes, which body and Accept header it carries, how the reply is read, and that nothing is sent
 * while reachability reports no network.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Tests;
using TorveDor.Document.DataSources;
using Xunit;

namespace TorveDor.Document.Tests;

public class DocumentDataSourceTests
{
    /// <summary>
    /// The shape the reply rows are read into; only Name is compared.
    /// </summary>
    public class Result
    {
        public string Name { get; set; }
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeReachability _reachability = new FakeReachability();
    private readonly DocumentDataSource _dataSource;

    public DocumentDataSourceTests()
    {
        _dataSource = new DocumentDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), _reachability, null);
    }

    [Fact]
    public async Task DocumentActionsPostToTheDocumentFlowServiceAndGiveTheFirstResult()
    {
        // Every request gets the same two-row OData reply.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"Name\":\"Approve\"},{\"Name\":\"Reject\"}]}}";

        // The action name is appended to the document-flow service path under the connection's
        // base address.
        var result = await _dataSource.DocumentPostAsync<Result>("DocumentAction", "{\"Name\":\"Save\"}", CancellationToken.None);

        var sent = Assert.Single(_client.Sent);
        Assert.Equal("http://127.0.0.1:5080/services/calvetro.documentflow.rest.svc/DocumentAction", sent.Uri.ToString());
        Assert.Equal("{\"Name\":\"Save\"}", sent.Body);
        Assert.Equal("application/json;odata=verbose", sent.Headers["Accept"]);
        // Of the two rows, only the first comes back.
        Assert.Equal("Approve", result.Name);
    }

    [Fact]
    public async Task OfflineActionsFailWithoutSending()
    {
        _reachability.Status = NetworkStatus.NotReachable;

        // The offline check fails before anything is sent, so the client's sent list stays empty.
        await Assert.ThrowsAsync<CalvetroOfflineException>(() => _dataSource.DocumentPostAsync<Result>("DocumentAction", "{}", CancellationToken.None));

        Assert.Empty(_client.Sent);
    }
}
