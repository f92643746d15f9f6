/*
 * Drives the time-off and sick-leave repositories over a SynergyDataSource whose connection hands
 * every request to FakeRestClient, which records what is sent and answers with the JSON from its
 * Reply function. FakeApplicationInfo supplies the server settings that name the request types,
 * plus the user's resource id, through a DispatchProxy, so only the members the repositories read
 * need real answers. Each test sets the reply, calls the repository, then checks the sent URIs and
 * bodies and how the answer was mapped. xUnit makes a fresh class instance per test, so each test
 * has its own client and Sent starts empty.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using DryIoc;
using TorveDor.Absence.Repositories;
using Xunit;

namespace TorveDor.Absence.Tests;

/// <summary>
/// The application as the absence repositories read it: its server settings and the signed-in user.
/// </summary>
public class FakeApplicationInfo : DispatchProxy
{
    public SynergySettingsCollection Settings { get; } = new SynergySettingsCollection();

    /// <summary>
    /// Both request types are stored exactly as given, empty or null included, and ViewHourDay is
    /// always false.
    /// </summary>
    public static IApplicationInfo Create(string vacationRequestType, string sickRequestType)
    {
        // Create returns an object that implements IApplicationInfo and routes every member call
        // to Invoke; the cast through object reaches this class's Settings.
        var info = DispatchProxy.Create<IApplicationInfo, FakeApplicationInfo>();
        var settings = ((FakeApplicationInfo)(object)info).Settings;
        settings.Add(new SynergySetting { Name = "VacationRequestType", Value = vacationRequestType });
        settings.Add(new SynergySetting { Name = "SickRequestType", Value = sickRequestType });
        settings.Add(new SynergySetting { Name = "ViewHourDay", Value = false });
        return info;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        // Property getters arrive as get_ methods; only these two are answered.
        switch (targetMethod.Name)
        {
            case "get_SynergySettings":
                return Settings;
            case "get_UserInfo":
                // A new UserInfo on every call, always with resource id 1001, which the duration
                // request sends as its ResourceID.
                return new UserInfo { ResourceId = 1001 };
            default:
                // Any other member returns its type's default: a zeroed value for value types, and
                // null for reference types and void.
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }
    }
}

[Collection("Absence")]
public class AbsenceRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeReachability _reachability = new FakeReachability();
    private readonly SynergyDataSource _dataSource;

    private const string FirstPage = "{\"d\":{\"results\":[" +
        "{\"ID\":\"6f1d3a34-0d4b-4c55-8f3e-2a7f0c9b1e01\",\"Description\":\"Summer\",\"Status\":1,\"StatusDescription\":\"Approved\"," +
        "\"DurationInDay\":-5,\"DurationInHour\":-40,\"StartDate\":\"2026-07-06T00:00:00\",\"EndDate\":\"2026-07-10T00:00:00\"}]," +
        "\"__next\":\"http://127.0.0.1:5080/services/calvetro.entity.rest.svc/RequestSearchList?$skiptoken=guid'6f1d'\"}}";

    public AbsenceRepositoryTests()
    {
        // The reachability object is kept in a field so a test can mark the server unreachable.
        _dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), _reachability, null);
    }

    /// <summary>
    /// Unescaping lets the assertions use plain spaces and quotes in the OData query text.
    /// </summary>
    private string Query(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task TimeOffListAsksDayRequestsOfTheVacationTypeNewestFirstAndPagesOnWithTheServersToken()
    {
        // Every request gets the same page: one item and a __next link that carries the skiptoken.
        _client.Reply = _ => FirstPage;
        var repository = new TimeOffRepository(_dataSource, FakeApplicationInfo.Create("12", "13"));

        var items = await repository.GetTimeOffList();
        // The request for the next page must use the token from the first answer's __next link.
        await repository.GetNextTimeOffList();

        var first = Query(0);
        Assert.Contains("/services/calvetro.entity.rest.svc/RequestSearchList", first);
        Assert.Contains("RequestType eq 12 and DurationInDay lt 0", first);
        Assert.Contains("$orderby=StartDate desc", first);
        Assert.Contains("$top=20", first);
        // Only the follow-up request may carry a skiptoken.
        Assert.DoesNotContain("skiptoken", first);
        Assert.Contains("$skiptoken=guid'6f1d'", Query(1));

        var item = Assert.Single(items);
        Assert.Equal(Guid.Parse("6f1d3a34-0d4b-4c55-8f3e-2a7f0c9b1e01"), item.RequestId);
        Assert.Equal("Summer", item.Description);
        // The repository keeps the server's negative durations; the sign is dropped only by the
        // cell models.
        Assert.Equal(-5, item.DurationInDays);
        Assert.Equal(-40, item.DurationInHours);
        Assert.Equal(1, item.StatusId);
        Assert.Equal("Approved", item.StatusDescription);
        Assert.Equal(new DateTime(2026, 7, 6), item.StartDate);
    }

    [Fact]
    public async Task SickLeaveListAsksTheSickTypeAndWithoutATokenNoNextPageIsAsked()
    {
        // An answer without a __next link leaves no next page.
        _client.Reply = _ => "{\"d\":{\"results\":[]}}";
        var repository = new SickLeaveRepository(_dataSource, FakeApplicationInfo.Create("12", "13"));

        Assert.Empty(await repository.GetSickLeaveList());
        Assert.Empty(await repository.GetNextSickLeaveList());

        Assert.Contains("RequestType eq 13", Query(0));
        Assert.DoesNotContain("DurationInDay", Query(0));
        // Only the first call reached the client; the next-page call sent nothing.
        Assert.Single(_client.Sent);
    }

    [Fact]
    public async Task WithoutAConfiguredRequestTypeNoListIsAsked()
    {
        // An empty request type and a null one both count as not configured.
        var info = FakeApplicationInfo.Create("", null);

        Assert.Empty(await new TimeOffRepository(_dataSource, info).GetTimeOffList());
        Assert.Empty(await new SickLeaveRepository(_dataSource, info).GetNextSickLeaveList());
        // Neither repository sent anything, and both returned empty lists.
        Assert.Empty(_client.Sent);
    }

    [Fact]
    public async Task BalanceIsReadFromTheYearEndActionAndAnEmptyAnswerIsAZeroBalance()
    {
        var repository = new TimeOffRepository(_dataSource, FakeApplicationInfo.Create("12", "13"));
        _client.Reply = _ => "{\"d\":{\"results\":[{\"Balance\":12.5,\"Unit\":\"Days\",\"Year\":2026}]}}";

        var balance = await repository.GetTimeOffBalance();

        Assert.EndsWith("/services/calvetro.action.rest.svc/GetYearEndBalance_Process", _client.Sent[0].Uri.ToString());
        Assert.Equal(12.5, balance.Balance);
        Assert.Equal("Days", balance.Unit);
        Assert.Equal(2026, balance.Year);

        _client.Reply = _ => "{\"d\":{\"results\":[]}}";
        // An empty result still yields a balance object, with a zero balance and no unit.
        var empty = await repository.GetTimeOffBalance();
        Assert.Equal(0, empty.Balance);
        Assert.Null(empty.Unit);
    }

    [Fact]
    public async Task DurationSendsTheDatesAndTimesOfTheUserAndIsNullWhenTheServerCannotBeReached()
    {
        // An IApplicationInfo is put in the app's container before the duration call; the
        // container is created if none exists, and any earlier registration is replaced.
        CyveTix.App.IoC.Container ??= new Container();
        CyveTix.App.IoC.Container.Unregister<IApplicationInfo>();
        CyveTix.App.IoC.Container.RegisterInstance(FakeApplicationInfo.Create("12", "13"));
        var repository = new TimeOffRepository(_dataSource, FakeApplicationInfo.Create("12", "13"));
        _client.Reply = _ => "{\"d\":{\"results\":[{\"DaysHours\":\"Days\",\"Duration\":3}]}}";

        // Dates come from the first two arguments and times from the last two: a start of
        // 2026-03-02 17:00 sends only '2026-03-02', and 09:30 on 2026-01-01 sends StartTime
        // '09:30'.
        var duration = await repository.GetTimeOffDuration(new DateTime(2026, 3, 2, 17, 0, 0), new DateTime(2026, 3, 4), new DateTime(2026, 1, 1, 9, 30, 0), new DateTime(2026, 1, 1, 17, 0, 0));

        var sent = Assert.Single(_client.Sent);
        Assert.EndsWith("/services/calvetro.action.rest.svc/GetRequestDuration_Process", sent.Uri.ToString());
        Assert.Contains("'RequestType':'12', 'ResourceID': 1001", sent.Body);
        Assert.Contains("'StartDate':'2026-03-02','EndDate':'2026-03-04','StartTime':'09:30','EndTime':'17:00'", sent.Body);
        Assert.Equal(3, duration.Duration);
        Assert.Equal("Days", duration.DaysHours);

        // With the network marked unreachable, the call returns null instead of a duration.
        _reachability.Status = NetworkStatus.NotReachable;
        Assert.Null(await repository.GetTimeOffDuration(DateTime.Today, DateTime.Today, DateTime.Today, DateTime.Today));
    }
}
