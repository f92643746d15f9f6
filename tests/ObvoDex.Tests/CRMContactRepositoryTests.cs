/*
 * Runs the CRM contact repository against a data source over a fake REST client, which returns a
 * fixed reply and records every request. The tests check the query each call sends, how paging
 * continues from the reply's next link, and how reply fields map onto contacts.
 */
using System;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Tests;
using ObvoDex.Repositories;
using Xunit;

namespace ObvoDex.Tests;

public class CRMContactRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly CRMContactRepository _repository;

    public CRMContactRepositoryTests()
    {
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new CRMContactRepository(dataSource);
    }

    /// <summary>
    /// URI escapes are undone so the filters can be matched as written.
    /// </summary>
    private string Sent(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task TheNextPageContinuesFromTheTokenOfTheCallBeforeIt()
    {
        // The reply includes a __next link with a skip token, which the following page call must
        // use.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ContactID\":\"00000000-0000-0000-0002-000000000001\",\"ContactFullName\":\"Anna Groot\",\"PersonID\":\"7\",\"RoleDescription\":\"Buyer\"}],\"__next\":\"http://127.0.0.1:5080/OpportunityContact?$skiptoken=P20\"}}";

        var first = await _repository.GetOpportunityContactsAsync(12);
        await _repository.GetNextOpportunityContactsAsync(12);

        // The first call filters on the opportunity and on type A, and carries no token.
        Assert.Contains("OpportunityID eq 12", Sent(0));
        Assert.Contains("Type eq 'A'", Sent(0));
        Assert.DoesNotContain("skiptoken", Sent(0));
        Assert.Contains("skiptoken=P20", Sent(1));
        var contact = Assert.Single(first);
        // RoleDescription maps to JobDescription and PersonID to PersonId; without a main flag,
        // IsMain is false.
        Assert.Equal("Buyer", contact.JobDescription);
        Assert.Equal("7", contact.PersonId);
        Assert.False(contact.IsMain);
    }

    [Fact]
    public async Task TheMainContactIsAskedForAndAbsentWhenNoneIsFlagged()
    {
        // An empty result list, so no contact is flagged as main.
        _client.Reply = _ => "{\"d\":{\"results\":[]}}";

        var main = await _repository.GetMainOpportunityContact(12);

        Assert.Contains("MainContact eq true", Sent(0));
        Assert.Null(main);
    }
}
