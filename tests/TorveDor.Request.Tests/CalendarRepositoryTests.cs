/*
 * Checks the OData filter the calendar repository builds. The repository runs over a fake REST
 * client that records every request it receives and answers each one with the same single calendar
 * item.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Tests;
using TorveDor.Request.Repositories;
using Xunit;

namespace TorveDor.Request.Tests;

public class CalendarRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly CalendarRepository _repository;

    public CalendarRepositoryTests()
    {
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
        _repository = new CalendarRepository(dataSource);
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ID\":\"8b0c2f1e-1d2a-4f3b-9c4d-5e6f7a8b9c0d\",\"Description\":\"Team meeting\",\"AccountName\":\"Acme\","
                             + "\"RequestTypeColor\":3,\"StartDate\":\"2026-05-12T09:00:00\",\"EndDate\":\"2026-05-12T10:00:00\",\"HasRightsToSeeTheLink\":true}]}}";
    }

    [Fact]
    public async Task MonthsAroundADateAskForEveryRequestOverlappingThemAndListThem()
    {
        // A mid-month date with one month on either side asks for the span from midnight on the
        // first day of the previous month to 23:59:59 on the last day of the following month. A
        // request matches when it starts before that span ends and ends after it starts, so any
        // overlap counts.
        var items = await _repository.GetCalendarItemsInMonth(new DateTime(2026, 5, 15), 1, 1);

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.Query);
        Assert.Contains("StartDate le datetime'2026-06-30T23:59:59'", query);
        Assert.Contains("and EndDate ge datetime'2026-04-01T00:00:00'", query);
        // Without a person, no PersonID clause is added.
        Assert.DoesNotContain("PersonID", query);
        var item = Assert.Single(items);
        Assert.Equal("8b0c2f1e-1d2a-4f3b-9c4d-5e6f7a8b9c0d", item.Id);
        Assert.Equal("Team meeting", item.Description);
        Assert.Equal("Acme", item.AccountName);
        Assert.Equal(new DateTime(2026, 5, 12, 9, 0, 0), item.StartDate);
        Assert.True(item.HasRightsToSeeTheLink);
    }

    [Fact]
    public async Task AnotherPersonsWeeksAreNarrowedToThatPerson()
    {
        // Two weeks from an afternoon time run from midnight that day to 23:59:59 thirteen days
        // later, so the time of day is dropped.
        await _repository.GetCalendarWeeksListForPerson(new DateTime(2026, 5, 11, 14, 30, 0), 42, 2);

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.Query);
        Assert.Contains("StartDate le datetime'2026-05-24T23:59:59'", query);
        Assert.Contains("EndDate ge datetime'2026-05-11T00:00:00'", query);
        // The person id given is appended as an extra clause.
        Assert.Contains("and PersonID eq 42", query);
    }
}
