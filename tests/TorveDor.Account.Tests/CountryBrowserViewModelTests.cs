/*
 * Tests that the country browser fetches countries only when it has no cached list, and hands a
 * fetched list to the editing view model to keep. The first browser starts with no cache, loads
 * from the repository and passes the result to the editor's CacheCountries. A second browser is
 * given that cached list and must fill itself without another request. Attach starts the load
 * without awaiting it, so the test polls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Account.DataSources;
using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Models.Contacts;
using TorveDor.Account.Repositories;
using TorveDor.Account.ViewModels;
using Xunit;

namespace TorveDor.Account.Tests;

[Collection("Forms")]
public class CountryBrowserViewModelTests
{
    /// <summary>
    /// Records whatever the browser hands back for caching. NewAccountCallback is not used here.
    /// </summary>
    private class Editor : IEditAccountViewModel
    {
        public List<Country> Cached { get; private set; }
        public void NewAccountCallback(Contact contact) { }
        public void CacheCountries(IEnumerable<Country> data) => Cached = data.ToList();
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly AccountRepository _repository;

    public CountryBrowserViewModelTests()
    {
        Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        var dataSource = new AccountDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        // The repository gets a null binary source because the country list never uses it.
        _repository = new AccountRepository(dataSource, new AccountRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 } }, null);
        _client.Reply = _ => "{\"d\":{\"results\":[{\"Code\":\"BE\",\"Description\":\"Belgium\"},{\"Code\":\"NL\",\"Description\":\"Netherlands\"}]}}";
    }

    [Fact]
    public async Task TheCountriesAreLoadedOnceAndHandedToTheEditorToKeep()
    {
        var editor = new Editor();
        var first = new CountryBrowserViewModel(_repository);
        first.SetCachedData(null, editor);
        first.Attach(null);
        // Waits up to about half a second, fifty 10 ms steps, for the unawaited load to reach the
        // editor.
        for (int i = 0; i < 50 && editor.Cached == null; i++) await Task.Delay(10);

        var second = new CountryBrowserViewModel(_repository);
        second.SetCachedData(editor.Cached, editor);
        second.Attach(null);
        for (int i = 0; i < 50 && second.Countries.Count == 0; i++) await Task.Delay(10);

        // Only one request is sent in total, which shows the second browser used the cached list.
        Assert.Single(_client.Sent);
        Assert.Equal(new[] { "BE", "NL" }, editor.Cached.Select(c => c.Code));
        Assert.Equal(new[] { "BE", "NL" }, second.Countries.Select(c => c.Code));
    }
}
