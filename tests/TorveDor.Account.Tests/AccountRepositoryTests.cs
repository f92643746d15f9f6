/*
 * Tests the account repository against scripted REST replies: account search filters, country
 * search merging, social link URLs, reading an account from the flow service and saving changed
 * fields through it. The repository is built on a real AccountDataSource over a fake client. Tests
 * check the outgoing URL or body and the mapped result. A minimal application info and a binary
 * source that throws on every call supply the repository's other dependencies. Other test classes
 * in this project reuse TestApplicationInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Account.DataSources;
using TorveDor.Account.Repositories;
using Xunit;

namespace TorveDor.Account.Tests;

public class AccountRepositoryTests
{
    /// <summary>
    /// Every override returns an empty or null value, so only the ServerInfo and UserInfo set by
    /// each test affect the repository.
    /// </summary>
    internal class TestApplicationInfo : CyveTix.Synergy.Models.ApplicationInfo
    {
        public override double MinimumVersion => 0;
        public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve => new Dictionary<string, Dictionary<string, Type>>();
        public override string AppIdentifier => "TorveDor.Account.Tests";
        public override string AppDisplayName => "Test";
        public override string AndroidAnalyticsProperty => null;
        public override string iOSAnalyticsProperty => null;
        public override string UWPAnalyticsProperty => null;
        public override string ApplicationGlyph => null;
        public override List<IMenuItem> Menu { get; protected set; } = new List<IMenuItem>();
    }

    /// <summary>
    /// Each member throws NotSupportedException, so any test that reached binary data would fail
    /// loudly.
    /// </summary>
    private class NoBinaryDataSource : IBinaryDataSource
    {
        public Task<bool> UploadBinaryData(Guid messageId, byte[] binaryData, IUploadProgress progressListener, CancellationTokenSource tokenSource) => throw new NotSupportedException();
        public Task<bool> UploadBinaryData(Guid messageId, string stringData, CancellationTokenSource tokenSource) => throw new NotSupportedException();
        public Task<string> RetrieveBinaryData(Guid messageId, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Task<byte[]> RetrieveBinaryDataFile(Guid messageId, CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly AccountRepository _repository;

    public AccountRepositoryTests()
    {
        var dataSource = new AccountDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        var info = new TestApplicationInfo { ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo() };
        _repository = new AccountRepository(dataSource, info, new NoBinaryDataSource());
    }

    /// <summary>
    /// Unescaping turns the percent-encoded OData filter back into plain text, so filters can be
    /// matched literally.
    /// </summary>
    private string Query(int index = 0) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task AnAccountSearchAsksForTheNameWithItsQuotesDoubledAndTheCityFallsBackToTheVisitCity()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ID\":\"00000000-0000-0000-0001-000000000001\",\"AccountName\":\"O'Neill BV\",\"CustomerTypeDescription\":\"Customer\",\"VisitCity\":\"Delft\",\"PersonID\":null}]}}";

        // The second argument false means the search is not limited to the user's own accounts, so
        // no AccountManagerID filter is sent.
        var accounts = await _repository.SearchAccounts("O'Neill", false);

        Assert.Contains("/services/calvetro.entity.rest.svc/MobileAccount", Query());
        // The single quote in the name is doubled, as OData string literals need, so the quote
        // cannot end the literal early.
        Assert.Contains("substringof('O''Neill', AccountName) eq true", Query());
        Assert.DoesNotContain("AccountManagerID", Query());
        var account = Assert.Single(accounts);
        Assert.Equal("O'Neill BV", account.AccountName);
        // The reply has no City, so the account's city is taken from VisitCity.
        Assert.Equal("Delft", account.City);
        Assert.Null(account.PersonId);
    }

    [Fact]
    public async Task CountrySearchGivesCodeMatchesFirstAndSkipsDescriptionMatchesWithTheSameCode()
    {
        // Requests whose filter uses "startswith" match the code and get only NL. Any other
        // request is the description search and gets NL and AN.
        _client.Reply = r => r.Uri.ToString().Contains("startswith")
            ? "{\"d\":{\"results\":[{\"Code\":\"NL\",\"Description\":\"Netherlands\"}]}}"
            : "{\"d\":{\"results\":[{\"Code\":\"NL\",\"Description\":\"Netherlands\"},{\"Code\":\"AN\",\"Description\":\"Netherlands Antilles\"}]}}";

        var countries = await _repository.SearchCountries("N");

        Assert.Equal(2, _client.Sent.Count);
        // Two requests go out. Code matches come first, and the description match whose code NL
        // was already found is skipped, giving NL then AN.
        Assert.Equal(new[] { "NL", "AN" }, countries.Select(c => c.Code));
    }

    [Fact]
    public async Task ASocialLinkGetsItsUrlFromTheTypesFormatOnlyWhenBothAreThere()
    {
        // The first link's format contains a '#', which the link value replaces. The second format
        // is empty, so that reference gets no URL.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"Link\":\"bright\",\"SocialMediaTypeFormat\":\"https://social.example/#\"},{\"Link\":\"plain\",\"SocialMediaTypeFormat\":\"\"}]}}";

        var references = await _repository.GetExternalReferences("Account", Guid.NewGuid());

        Assert.Contains("ExternalReferenceList", Query());
        Assert.Equal("https://social.example/bright", references[0].SocialMediaTypeURL);
        Assert.Null(references[1].SocialMediaTypeURL);
    }

    [Fact]
    public async Task AnAccountFromTheFlowTakesItsMainAddressFromTheMailAddress()
    {
        var id = Guid.NewGuid();
        // Blocked arrives as the string "1" and must map to true. The only address has type MAIL,
        // and the account's main address is read from it.
        _client.Reply = _ => "{\"d\":{\"results\":[{" +
            "\"AccountHeader\":{\"AccountID\":\"" + id + "\",\"Status\":\"A\",\"StatusDescription\":\"Active\",\"AccountType\":\"C\",\"AccountTypeDescription\":\"Customer\"}," +
            "\"Fields\":{\"results\":[{\"Name\":\"AccountName\",\"DataType\":\"String\",\"Value\":\"Bright Marine BV\"},{\"Name\":\"Blocked\",\"DataType\":\"Boolean\",\"Value\":\"1\"}]}," +
            "\"Actions\":{\"results\":[{\"Name\":\"Save\",\"Caption\":\"Save\"}]}," +
            "\"Addresses\":{\"results\":[{\"Type\":\"MAIL\",\"Line1Field\":{\"Name\":\"MailingAddress1\",\"DataType\":\"String\",\"Value\":\"Havenweg 12\"},\"CityField\":{\"Name\":\"MailingCity\",\"DataType\":\"String\",\"Value\":\"Rotterdam\"},\"CountryField\":{\"Name\":\"MailingCountry\",\"DataType\":\"String\",\"Value\":\"NL\",\"IsBrowseable\":true,\"DisplayValue\":\"NL\",\"DisplayDescription\":\"Netherlands\"}}]}," +
            "\"Monitors\":{\"results\":[{\"Name\":\"AccountCardFinance\",\"IsVisible\":false}]}}]}}";

        // One RetrieveAll post to the flow service carries the id in its body. Header, fields,
        // actions, address and monitors are all read from that single reply.
        var account = await _repository.GetAccount(id);

        var sent = Assert.Single(_client.Sent);
        Assert.EndsWith("/services/calvetro.accountflow.rest.svc/RetrieveAll", sent.Uri.ToString());
        Assert.Contains(id.ToString(), sent.Body);
        Assert.Equal(id, account.Id);
        Assert.Equal("Bright Marine BV", account.Name);
        Assert.True(account.IsBlocked);
        Assert.Equal("Save", Assert.Single(account.Actions).Name);
        Assert.Equal("Havenweg 12", account.MainAddressStreet);
        Assert.Equal("Rotterdam", account.MainAddressCity);
        Assert.Equal("NL", account.MainAddressCountryCode);
        // The country description comes from the browsable field's DisplayDescription, while the
        // code comes from its value.
        Assert.Equal("Netherlands", account.MainAddressCountryDescription);
        Assert.False(Assert.Single(account.Monitors).IsVisible);
    }

    [Fact]
    public async Task SavingThroughTheFlowSendsOnlyTheChangedFieldsWithTheAccountsIdAndType()
    {
        var id = Guid.NewGuid();
        _client.Reply = _ => "{\"d\":{\"results\":[]}}";
        var name = new TorveDor.Account.Accounts.AccountProperty<string> { Name = "AccountName", DataTypeString = "String" };
        // SetInitialValue fixes each property's starting value. Only name is changed afterwards,
        // so phone stays unchanged and is not sent.
        name.SetInitialValue("Bright Marine BV");
        var phone = new TorveDor.Account.Accounts.AccountProperty<string> { Name = "PhoneNumber", DataTypeString = "String" };
        phone.SetInitialValue("+31 10 444 0000");
        name.Value = "Bright Marine";

        // An empty results array makes DoAction return null.
        var result = await _repository.DoAction(id, "C", "Save", new[] { name, phone }, null);

        Assert.Null(result);
        var body = Newtonsoft.Json.Linq.JObject.Parse(Assert.Single(_client.Sent).Body);
        Assert.Equal("Save", (string)body["Name"]);
        var fields = body["InputMessage"].ToDictionary(p => (string)p["Name"], p => (string)p["Value"]);
        // The input message holds the changed field and then ID and Type, in that order.
        Assert.Equal(new[] { "AccountName", "ID", "Type" }, fields.Keys);
        Assert.Equal("Bright Marine", fields["AccountName"]);
        Assert.Equal(id.ToString(), fields["ID"]);
        Assert.Equal("C", fields["Type"]);
    }
}
