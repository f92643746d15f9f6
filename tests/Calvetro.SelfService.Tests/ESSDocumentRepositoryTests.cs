/*
 * Checks how ESSDocumentRepository turns its calls into list queries on the Document endpoint and
 * how it maps the rows that come back. Each test gets a fresh RecordingDataSource and a repository
 * built for resource 42, so every query it asserts must carry PersonID eq 42. The data source
 * records each endpoint string, returns whatever page is queued and sets SkipToken after each
 * call. The repository learns from that token whether a next page exists, so the paging tests call
 * a first-page method before the next-page one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvetro.SelfService;
using Calvetro.SelfService.Repositories;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.DataSources;
using CyveTix.Models;
using TorveDor.Document.DataModels;
using Xunit;

namespace Calvetro.SelfService.Tests;

public class ESSDocumentRepositoryTests
{
    /// <summary>
    /// Records every list endpoint asked for, answers with the queued page and hands out the
    /// queued skip token after each call.
    /// </summary>
    private class RecordingDataSource : ISynergyDataSource
    {
        /// <summary>
        /// Every endpoint passed to GetListAsync, in call order; tests use Assert.Single or an
        /// index on it to tell first and next pages apart.
        /// </summary>
        public List<string> Endpoints { get; } = new List<string>();
        /// <summary>
        /// Page returned by the next list call; when left null, GetListAsync returns null, which
        /// the repository must turn into an empty list.
        /// </summary>
        public List<DocumentListItemData> NextPage { get; set; }
        public string NextSkipToken { get; set; }
        public string SkipToken { get; private set; }
        public string NextUrl => null;

        public Task<List<T>> GetListAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class
        {
            Endpoints.Add(endpoint);
            // The token is set during the call, as a response would carry it, so the repository
            // can read it only after the page comes back; a null NextSkipToken clears it and means
            // no next page.
            SkipToken = NextSkipToken;
            // The as cast gives the queued list only when T is DocumentListItemData; for any other
            // T the repository receives null.
            return Task.FromResult(NextPage as List<T>);
        }

        /// <summary>
        /// Every member besides GetListAsync throws, so a test fails at once if the repository
        /// reaches for anything else.
        /// </summary>
        public Task<T> ActionPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<List<T>> ActionPostListAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<T> GetEntityAsync<T>(string endpoint, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<T> GetEntityAsync<T>(string endpoint, bool useSingleResultService, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<byte[]> GetFileAsync(string endpoint, string fileName, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<PingResult> PingAsync(string url, UserAgentBuilder userAgentBuilder) => throw new NotSupportedException();
        public Task<bool> CheckSvcHandler() => throw new NotSupportedException();
        public Task<T> PostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<T> PutAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task MergeAsync(string endpoint, string postData, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<T> RequestPostAsync<T>(string endpoint, string postData, CancellationToken cancellationToken) where T : class => throw new NotSupportedException();
        public Task<bool> DeleteAsync(string endpoint, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task SendBacoAppLogAsync(string postData) => throw new NotSupportedException();
        public void ResetClient() { }
    }

    /// <summary>
    /// xUnit creates a new class instance for each test, so the recorded endpoints and queued pages
    /// never carry over between tests.
    /// </summary>
    private readonly RecordingDataSource _dataSource = new RecordingDataSource();
    private readonly ESSDocumentRepository _repository;

    public ESSDocumentRepositoryTests()
    {
        // ResourceId 42 is the value the repository must place in the PersonID filter.
        var applicationInfo = new SelfServiceApplicationInfo { UserInfo = new UserInfo { ResourceId = 42 } };
        _repository = new ESSDocumentRepository(_dataSource, applicationInfo);
    }

    [Fact]
    public async Task SalarySlipsAskForTheUsersType4DocumentsNewestFirst()
    {
        await _repository.GetSalarySlips();

        // Assert.Single proves that exactly one request was made and returns that request for the
        // checks that follow.
        var endpoint = Assert.Single(_dataSource.Endpoints);
        Assert.StartsWith("/services/calvetro.entity.rest.svc/Document?", endpoint);
        Assert.Contains("PersonID eq 42", endpoint);
        Assert.Contains("Type eq 4", endpoint);
        Assert.Contains("$orderby=CreatedDate desc", endpoint);
        Assert.Contains("$top=20", endpoint);
        // No token is queued, so the first page must go out without $skiptoken.
        Assert.DoesNotContain("$skiptoken", endpoint);
    }

    [Fact]
    public async Task PersonalFilesTakeEveryTypeButSalarySlips()
    {
        await _repository.GetPersonalFiles();

        var endpoint = Assert.Single(_dataSource.Endpoints);
        Assert.Contains("PersonID eq 42", endpoint);
        Assert.Contains("Type ne 4", endpoint);
        Assert.DoesNotContain("Type eq 4", endpoint);
    }

    [Fact]
    public async Task NextPageUsesTheTokenOfTheLastResponse()
    {
        // The token is queued before the first call, so the first response hands back page2, and
        // GetNextSalarySlips must append it to its query.
        _dataSource.NextSkipToken = "page2";
        await _repository.GetSalarySlips();
        await _repository.GetNextSalarySlips();

        Assert.DoesNotContain("$skiptoken", _dataSource.Endpoints[0]);
        Assert.Contains("$skiptoken=page2", _dataSource.Endpoints[1]);
    }

    [Fact]
    public async Task NextPageWithoutATokenLoadsNothing()
    {
        // No first-page call has run, so SkipToken is null; the repository must return an empty
        // list without sending any request.
        Assert.Empty(await _repository.GetNextPersonalFiles());

        Assert.Empty(_dataSource.Endpoints);
    }

    [Fact]
    public async Task SearchDoublesQuotesAndEscapesTheTerm()
    {
        // The apostrophe is doubled for the string literal and then URL-encoded: ' becomes %27%27
        // and the space becomes %20, which gives John%27%27s%20file.
        await _repository.SearchPersonalFiles("John's file");

        var endpoint = Assert.Single(_dataSource.Endpoints);
        Assert.Contains("substringof('John%27%27s%20file', Subject)", endpoint);
        Assert.Contains("Type ne 4", endpoint);
    }

    [Fact]
    public async Task NoDataGivesAnEmptyList()
    {
        _dataSource.NextPage = null;
        var list = await _repository.GetSalarySlips();

        Assert.NotNull(list);
        Assert.Empty(list);
    }

    [Fact]
    public async Task DataRowsBecomeListItems()
    {
        var id = Guid.NewGuid();
        _dataSource.NextPage = new List<DocumentListItemData>
        {
            new DocumentListItemData { ID = id, Subject = "Slip May", TypeName = "Salary", AttachmentCount = 1, IsEmail = false, CreatedDate = new DateTime(2026, 5, 31) }
        };

        var item = Assert.Single(await _repository.GetSalarySlips());

        // Each field of the data row must arrive on the list item; the row's ID becomes the item's
        // Id.
        Assert.Equal(id, item.Id);
        Assert.Equal("Slip May", item.Subject);
        Assert.Equal("Salary", item.TypeName);
        Assert.Equal(1, item.AttachmentCount);
        Assert.Equal(new DateTime(2026, 5, 31), item.CreatedDate);
    }
}
