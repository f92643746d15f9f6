using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.DataSources.DatabaseModels;
using CyveTix.Exceptions;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Repositories;
using Xunit;

namespace CyveTix.Tests;

#pragma warning disable CS0618
public class SystemInfoTests
{
    /// <summary>
    /// The social identity the identity route returns; the test compares it as a Guid.
    /// </summary>
    private const string Identity = "00000000-0000-0000-0020-000000001001";

    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeReachability _reachability = new FakeReachability();
    private readonly TranslationEngine _translations = new TranslationEngine();
    private readonly SqlDataSource _database = new SqlDataSource(new CoreSettings(new MemorySettings()), new FolderSQLite());
    private readonly SystemInfoRepository _repository;

    public SystemInfoTests()
    {
        var connection = new FakeConnection("http://127.0.0.1:5080", _client);
        _repository = new SystemInfoRepository(new SynergyDataSource(connection, _translations, _reachability, null),
            new ExternalDataSource(connection, _translations, _reachability), _database, _translations);
    }

    [Fact]
    public async Task ServerAndUserInfoAreReadFromTheServersRows()
    {
        // Replies are chosen by path; any other path gets a null body.
        _client.Reply = request => request.Uri.AbsolutePath switch
        {
            "/services/calvetro.entity.rest.svc/ServerInfo" => "{\"d\":{\"results\":[{\"ServerVersion\":\"503\",\"ServerVersionMinor\":\"2\",\"PINEnforced\":true,"
                + "\"CSModules\":\"CSSS, ZALREZO\",\"MobileMenuItems\":\"9,Chat\",\"LockMenu\":true}]}}",
            "/UserInfo" => "{\"d\":{\"results\":[{\"ResID\":1001,\"FullName\":\"Jan de Vries\",\"Language\":\"\"}]}}",
            "/api/exs/identity/get/1001/1" => "{\"ID\":\"" + Identity + "\",\"IdentityKey\":\"1001\",\"IdentityType\":1}",
            _ => null
        };

        var server = await _repository.GetServerInfo();
        var user = await _repository.GetUserInfo(server.ServerVersion);
        var oldServerUser = await _repository.GetUserInfo(258);

        // Version "503" and minor "2" combine to 503.2; the modules text is split on commas with
        // spaces trimmed.
        Assert.Equal(503.2, server.ServerVersion);
        Assert.True(server.PinEnforced && server.LockMenu);
        Assert.Equal(new[] { "CSSS", "ZALREZO" }, server.CSModules);
        // The menu list mixes a number and a name, and both become identifiers: "9,Chat" gives
        // Accounts then Chat.
        Assert.Equal(new[] { MenuItemIdentifier.Accounts, MenuItemIdentifier.Chat }, server.MobileMenuItems);
        Assert.Equal(1001, user.ResourceId);
        // An empty language becomes "EN".
        Assert.Equal("EN", user.Language);
        Assert.Equal(Guid.Parse(Identity), user.SocialIdentity);
        Assert.True(user.HasTriedRetrievingSocialId);
        // With server version 258 no identity request is made. That is why Sent holds 4 requests:
        // server info, user info, identity, and the second user info.
        Assert.Null(oldServerUser.SocialIdentity);
        Assert.Equal(4, _client.Sent.Count);
    }

    [Fact]
    public async Task EveryRequestedSettingComesBackReadAsItsType()
    {
        // One reply answers the single action call; each value is read as the type asked for in
        // the dictionary below.
        _client.Reply = _ => "{\"d\":{\"results\":["
            + "{\"SettingName\":\"ViewHourDay\",\"SettingValue1\":{\"results\":[\"1\"]}},"
            + "{\"SettingName\":\"VacationRequestType\",\"SettingValue1\":{\"results\":[\"12\"]}},"
            + "{\"SettingName\":\"SickRequestType\",\"SettingValue1\":{\"results\":[\"\"]}}]}}";

        var settings = await _repository.GetSynergySettings("HRM", new Dictionary<string, Type>
        {
            { "ViewHourDay", typeof(bool) }, { "VacationRequestType", typeof(int) }, { "SickRequestType", typeof(int) }, { "ExpenseClaimRequestType", typeof(int) }
        });

        var request = Assert.Single(_client.Sent);
        Assert.Equal("/services/calvetro.action.rest.svc/GetSettings_Process", request.Uri.AbsolutePath);
        // All requested names go out in one POST, comma-joined in dictionary order.
        Assert.Equal("{\"InputMessage\":{\"Module\":\"HRM\",\"Settings\":\"ViewHourDay,VacationRequestType,SickRequestType,ExpenseClaimRequestType\"}}", request.Body);
        Assert.Equal(true, settings["ViewHourDay"].Value);
        Assert.Equal(12, settings["VacationRequestType"].Value);
        Assert.Null(settings["SickRequestType"].Value);
        // An empty value and a setting missing from the reply both come back as entries with a
        // null value.
        Assert.Null(settings["ExpenseClaimRequestType"].Value);
    }

    [Fact]
    public async Task TranslationsAreKeptForADayAndUsedOffline()
    {
        // The database must be initialised before the repository can store translations in it.
        await _database.InitializeDatabase();
        // The first page links to a second page through a skiptoken; the terms added below hold
        // the English defaults.
        _client.Reply = request => request.Uri.Query.Contains("skiptoken")
            ? "{\"d\":{\"results\":[{\"ID\":\"50403\",\"Description\":\"Inloggen is mislukt.\"}]}}"
            : "{\"d\":{\"results\":[{\"ID\":\"36314\",\"Description\":\"Verbindingsfout.\"}],\"__next\":\"x?$skiptoken=1\"}}";
        var terms = new Dictionary<string, string> { { "36314", "Connection error." }, { "50403", "Logging in has failed." } };
        _translations.AddTerms(terms);

        await _repository.InitialiseTranslations("NL");
        await _repository.InitialiseTranslations("NL");

        Assert.Equal("$filter=Language eq 'NL'", Uri.UnescapeDataString(_client.Sent[0].Uri.Query.TrimStart('?')));
        // Two requests in all: both pages on the first call and none on the second, because the
        // same language was already downloaded that day.
        Assert.Equal(2, _client.Sent.Count);
        Assert.Equal("Inloggen is mislukt.", _translations.GetTranslation("50403"));

        // A day later and offline, the stored texts still apply.
        await _database.Connection.UpdateAsync(new DbTranslation { Language = "NL", DownloadedDate = DateTime.Now.AddDays(-2) });
        _reachability.Status = NetworkStatus.NotReachable;
        var offline = new TranslationEngine();
        offline.AddTerms(terms);
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), offline, _reachability, null);
        await new SystemInfoRepository(dataSource, null, _database, offline).InitialiseTranslations("NL");
        Assert.Equal("Verbindingsfout.", offline.GetTranslation("36314"));

        // A reset drops the file; the new one starts empty.
        await _repository.ResetDatabase();
        await _database.InitializeDatabase();
        Assert.Equal(0, await _database.Connection.Table<DbTerm>().CountAsync());
    }

    [Fact]
    public async Task PlainJsonRoutesReadBareRepliesAndRaiseTheServersError()
    {
        var external = new ExternalDataSource(new FakeConnection("http://127.0.0.1:5080", _client), _translations, _reachability);
        // GET gets a bare JSON array; every other method gets an OData-style error body.
        _client.Reply = request => request.Method == "GET"
            ? "[{\"Id\":\"" + Identity + "\"},{\"Id\":\"" + Guid.Empty + "\"}]"
            : "{\"error\":{\"code\":\"\",\"message\":{\"lang\":\"en-US\",\"value\":\"No chat room 7.\"}}}";

        var list = await external.GetListAsync<List<SocialIdentity>>("api/chat/room/get", CancellationToken.None);
        var error = await Assert.ThrowsAsync<CalvetroConnectionException>(() => external.PostAsync<string>("api/exs/chat/add/1", "{}", CancellationToken.None));

        Assert.Equal(Guid.Parse(Identity), list[0].Id);
        Assert.Equal("http://127.0.0.1:5080/api/chat/room/get", _client.Sent[0].Uri.ToString());
        Assert.Equal("application/json", _client.Sent[1].Headers["Content-Type"]);
        // The POST is sent as application/json, and the error's message.value becomes the
        // exception message.
        Assert.Equal("No chat room 7.", error.Message);
    }

    public class SocialIdentity
    {
        public Guid Id { get; set; }
    }
}
