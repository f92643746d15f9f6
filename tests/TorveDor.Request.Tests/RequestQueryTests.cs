/*
 * Checks the OData requests RequestRepository sends for the inbox, for an entity's request list
 * and for a request's attachments, and how it reads the replies. The fake application info reports
 * resource id 1001 as the user, so every filter on the user shows that number. The default reply
 * gives one inbox row plus a __next link carrying a skiptoken. Any query that already holds a
 * skiptoken gets an empty page, so the paging test follows exactly one next link.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using TorveDor.Request.Helpers;
using TorveDor.Request.Repositories;
using Xunit;
using static TorveDor.Request.Tests.RequestWorkflowTests;

namespace TorveDor.Request.Tests;

public class RequestQueryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly RequestRepository _repository;

    public RequestQueryTests()
    {
        var info = Answering.Create<IApplicationInfo>(out var answers);
        answers.Answers["get_UserInfo"] = _ => new UserInfo { ResourceId = 1001 };
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new RequestRepository(dataSource, null, info);
        _client.Reply = request => request.Uri.Query.Contains("skiptoken")
            ? "{\"d\":{\"results\":[]}}"
            : "{\"d\":{\"results\":[{\"ID\":\"00000000-0000-0000-0008-000000000001\",\"Description\":\"Christmas holiday\",\"RequestTypeDescription\":\"Leave\","
              + "\"Action\":3,\"ActionDescription\":\"Approve\",\"Status\":0,\"StatusDescription\":\"Open\",\"IsRead\":false,\"TaskID\":\"00000000-0000-0000-0008-000000000100\"}],"
              + "\"__next\":\"http://127.0.0.1:5080/services/calvetro.entity.rest.svc/RequestSearchList?$skiptoken=20\"}}";
    }

    /// <summary>
    /// Decodes the query string of the n-th request sent, so the asserts can match plain OData
    /// text.
    /// </summary>
    private string Query(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.Query);

    [Fact]
    public async Task TheInboxHoldsTheRequestsWaitingForTheUserNarrowedToTheChosenTypesAndUnread()
    {
        var inbox = await _repository.GetInbox(SortingOption.EndDate, true, new[] { 1, 2 }.ToList(), onlyUnread: true);

        Assert.EndsWith("/RequestSearchList", _client.Sent[0].Uri.AbsolutePath);
        // Types 1 and 2 are ORed inside brackets, and onlyUnread adds IsRead eq false, all after
        // the current-actor clause.
        Assert.Contains("$filter=CurrentActorID eq 1001 and ( RequestType eq 1 or RequestType eq 2 ) and IsRead eq false", Query(0));
        // Passing true with EndDate sorts newest first.
        Assert.Contains("$orderby=EndDate desc", Query(0));
        var item = Assert.Single(inbox);
        Assert.Equal("Approve", item.Status);
        Assert.False(item.IsRead);
        // TaskID is read from the row into the list item.
        Assert.Equal(new Guid("00000000-0000-0000-0008-000000000100"), item.TaskID);
    }

    [Fact]
    public async Task AnAccountsRequestsAreThoseOfThatAccountInWhichTheUserTakesTheChosenPartAndPageOn()
    {
        var account = Guid.NewGuid();

        // Involvement.Creator puts the user id into a Creator clause, and the account goes in as a
        // guid literal.
        await _repository.GetRequestListForEntity(SortingOption.ModifiedDate, "Account", account.ToString(), Involvement.Creator);
        // The next call follows the __next link from the first reply, so its query holds skiptoken
        // 20 and the fake answers it with no rows.
        var next = await _repository.GetNextRequestListForEntity(SortingOption.ModifiedDate, "Account", account.ToString(), Involvement.Creator);

        Assert.Contains($"$filter=Creator eq 1001 and AccountID eq guid'{account}'", Query(0));
        // Pages hold 20 rows.
        Assert.Contains("$top=20", Query(0));
        Assert.Contains("$skiptoken=20", Query(1));
        Assert.Empty(next);
    }

    [Fact]
    public async Task ARequestsFilesAreItsDocumentAttachmentsWithTheSignatureKeptApart()
    {
        var request = Guid.NewGuid();
        // Both rows belong to the request; the second is the signature, whose file name holds a
        // comma.
        _client.Reply = _ => "{\"d\":{\"results\":["
            + "{\"ID\":\"00000000-0000-0000-0009-000000000001\",\"DocumentID\":\"" + request + "\",\"AttachmentFileName\":\"ticket\",\"AttachmentFileExtension\":\"pdf\"},"
            + "{\"ID\":\"00000000-0000-0000-0009-000000000002\",\"DocumentID\":\"" + request + "\",\"AttachmentFileName\":\"signature,png\",\"AttachmentFileExtension\":\"png\"}]}}";

        var files = (await _repository.GetAttachmentListAsync(request)).ToList();
        var signature = await _repository.GetSignatureAsync(request);

        Assert.Contains($"$filter=DocumentID eq guid'{request}'", Query(0));
        // The file list leaves out the signature row. GetSignatureAsync returns that row, with
        // DocumentID read into DocumentId.
        Assert.Equal("ticket", Assert.Single(files).AttachmentFileName);
        Assert.Equal(new Guid("00000000-0000-0000-0009-000000000002"), signature.Id);
        Assert.Equal(request, signature.DocumentId);
    }
}
