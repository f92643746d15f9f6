/*
 * Drives FieldServiceDataSource through three fakes. FakeRestClient records every request in Sent
 * and answers it through Reply. FakeReachability sets the network status. FakeConnection supplies
 * the base address and token authentication. The tests check the POST that WorklistPostAsync
 * builds, its handling of the OData "d.results" envelope, its refusal to send while offline, and
 * that WorkRepository reports a server download as Online.
 */
using System.Threading;
using System.Threading.Tasks;
using Calvetro.FieldService.DataModels;
using Calvetro.FieldService.DataSources;
using Calvetro.FieldService.Helpers.Collections;
using Calvetro.FieldService.Repositories;
using CyveTix.DataSources;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Tests;
using Xunit;

namespace Calvetro.FieldService.Tests;

/// <summary>
/// The work list download: posted to the field service's work service, which answers in the
/// OData list envelope.
/// </summary>
public class FieldServiceDataSourceTests
{
    /// <summary>
    /// The JSON keys map onto these property names. A result without AccountName, such as J2,
    /// leaves that property null.
    /// </summary>
    public class Job
    {
        public string JobDetailID { get; set; }
        public string AccountName { get; set; }
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeReachability _reachability = new FakeReachability();
    private readonly FakeConnection _connection;
    private readonly FieldServiceDataSource _dataSource;

    public FieldServiceDataSourceTests()
    {
        // Token mode is expected to send AccessToken as a header of that name (asserted below).
        _connection = new FakeConnection("http://127.0.0.1:5080", _client) { AuthenticationMode = AuthenticationMode.Token, AccessToken = "token-1" };
        _dataSource = new FieldServiceDataSource(_connection, new TranslationEngine(), _reachability, null);
    }

    [Fact]
    public async Task TheWorkListIsPostedToTheWorkServiceAndItsFirstResultReturned()
    {
        // Two results come back, but only the first is returned, so the assertions read J1's
        // AccountName.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"JobDetailID\":\"J1\",\"AccountName\":\"Harbour Works\"},{\"JobDetailID\":\"J2\"}]}}";

        var job = await _dataSource.WorklistPostAsync<Job>("GetWorkList", "{\"Day\":\"2026-12-14\"}", CancellationToken.None);

        Assert.Equal("Harbour Works", job.AccountName);
        var sent = Assert.Single(_client.Sent);
        Assert.Equal("POST", sent.Method);
        // The method name is appended to the connection's base address plus the work service path.
        Assert.Equal("http://127.0.0.1:5080/services/calvetro.smswork.rest.svc/GetWorkList", sent.Uri.ToString());
        Assert.Equal("{\"Day\":\"2026-12-14\"}", sent.Body);
        Assert.Equal("application/json;odata=verbose", sent.Headers["Accept"]);
        Assert.Equal("token-1", sent.Headers["AccessToken"]);
    }

    [Fact]
    public async Task OfflineTheWorkListIsNotPosted()
    {
        // With the network marked unreachable, the call throws CalvetroOfflineException and
        // nothing is recorded in Sent.
        _reachability.Status = NetworkStatus.NotReachable;

        await Assert.ThrowsAsync<CalvetroOfflineException>(() => _dataSource.WorklistPostAsync<Job>("GetWorkList", "{}", CancellationToken.None));

        Assert.Empty(_client.Sent);
    }

    [Fact]
    public async Task AWorkListDownloadedFromANewerServerIsReportedOnline()
    {
        var stores = await FieldServiceStores.Create();
        // FieldServiceLocal is switched off so that the repository downloads from the server
        // instead of reading local data.
        stores.Settings.SetBoolValue("FieldServiceLocal", false);
        // Dependencies this download does not use are passed as null.
        var work = new WorkRepository(_dataSource, null, null, null, null, stores.Local, stores.Conflicts, stores.Settings, stores.Info, stores.SettingsDataSource);
        // One result whose Jobs list is empty, which is enough for an Online status.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"Jobs\":{\"results\":[]}}]}}";

        var result = await work.GetWorkList(GroupTypes.All);

        Assert.Equal(RepositoryResultStatus.Online, result.Status);
        // GetWorkList with GroupTypes.All is expected to post to RetrieveAll.
        Assert.EndsWith("/calvetro.smswork.rest.svc/RetrieveAll", Assert.Single(_client.Sent).Uri.ToString());
    }
}
