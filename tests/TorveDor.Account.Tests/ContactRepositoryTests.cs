/*
 * Tests the contact repository's search filters and how it maps contacts. A real SynergyDataSource
 * over a fake client returns one scripted contact, and each test reads the filter from the
 * unescaped request URL. The user's ResourceId, 42, is the value the "my contacts" filter compares
 * against AccountManagerID. The constructor's default reply has a blank FullName, so the mapped
 * name must come from ContactFullName.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Account.Repositories;
using Xunit;

namespace TorveDor.Account.Tests;

public class ContactRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly ContactRepository _repository;

    public ContactRepositoryTests()
    {
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        var info = new AccountRepositoryTests.TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 42 } };
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ContactID\":\"00000000-0000-0000-0002-000000000001\",\"FullName\":\" \",\"ContactFullName\":\"Anna Groot\",\"MainContact\":true}]}}";
        _repository = new ContactRepository(dataSource, info);
    }

    [Fact]
    public async Task MyContactsAreThoseOfMyAccountsUnlessTheSearchIsWithinOneAccount()
    {
        // With no account given, "mine" filters by AccountManagerID. When an account id is given,
        // that filter is dropped and replaced by an AccountID filter.
        var mine = await _repository.SearchContacts("Anna", true, null);
        var accountId = Guid.NewGuid();
        await _repository.SearchContacts("Anna", true, accountId);

        var first = Uri.UnescapeDataString(_client.Sent[0].Uri.ToString());
        var second = Uri.UnescapeDataString(_client.Sent[1].Uri.ToString());
        Assert.Contains("AccountManagerID eq 42", first);
        Assert.DoesNotContain("AccountManagerID", second);
        Assert.Contains("AccountID eq guid'" + accountId + "'", second);
        var contact = Assert.Single(mine);
        // The reply's FullName is a single space, so the name shown comes from ContactFullName.
        Assert.Equal("Anna Groot", contact.FullName);
        Assert.True(contact.IsMain);
    }

    [Fact]
    public async Task AnOpportunitysContactsShowTheirRoleAsJobDescription()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ContactID\":\"00000000-0000-0000-0002-000000000001\",\"ContactFullName\":\"Anna Groot\",\"RoleDescription\":\"Decision maker\",\"MainContact\":true}]}}";

        // A different endpoint is used for opportunity contacts. RoleDescription is mapped to
        // JobDescription, since these contacts have no job title.
        var contacts = await _repository.GetOpportunityContactsAsync(1);

        Assert.Contains("OpportunityContact", _client.Sent.Single().Uri.ToString());
        var contact = Assert.Single(contacts);
        Assert.Equal("Decision maker", contact.JobDescription);
        Assert.True(contact.IsMain);
    }
}
