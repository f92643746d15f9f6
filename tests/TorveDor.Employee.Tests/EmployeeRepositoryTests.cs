/*
 * Each test points the real entity data source at a recording client whose reply it chooses, calls
 * one repository method, and checks both the decoded request URL and the list items or card fields
 * built from the reply. Paging is driven by the reply's __next link. A page that carries one lets
 * the next-page call send its skiptoken, and a page without one ends the paging.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Tests;
using TorveDor.Employee.Repositories;
using Xunit;

namespace TorveDor.Employee.Tests;

/// <summary>
/// The employee repository's queries against the server's entity service, through the real data
/// source, and the list items it makes of the replies.
/// </summary>
public class EmployeeRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly EmployeeRepository _repository;

    public EmployeeRepositoryTests()
    {
        var connection = new FakeConnection("http://127.0.0.1:5080", _client);
        var dataSource = new SynergyDataSource(connection, new TranslationEngine(), new FakeReachability(), null);
        _repository = new EmployeeRepository(null, dataSource, null, connection);
    }

    /// <summary>
    /// For example, Page("{}") gives {"d":{"results":[{}]}}, and passing next adds "__next" with
    /// that URL after the results array.
    /// </summary>
    private static string Page(string rows, string next = null) =>
        "{\"d\":{\"results\":[" + rows + "]" + (next == null ? "" : ",\"__next\":\"" + next + "\"") + "}}";

    /// <summary>
    /// Unescaped so the asserts can match quotes, spaces and dollar signs as plain text.
    /// </summary>
    private string SentQuery(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task Team_AsksForTheManagersActiveEmployees_AndNamesThemByFullName()
    {
        _client.Reply = _ => Page("{\"ID\":7,\"FullName\":\"Ann Peters\",\"JobTitle\":\"Engineer\"}");

        // 42 is the manager whose team is asked for.
        var team = await _repository.GetTeam(42);

        var query = SentQuery(0);
        Assert.Contains("/services/calvetro.entity.rest.svc/SubordinatesList", query);
        Assert.Contains("Manager eq 42", query);
        Assert.Contains("employee_Status eq 'A'", query);
        // Only active employees of the listed types are asked for, grouped in one parenthesised
        // or-clause.
        Assert.Contains("and ( employee_Type eq 'E' or employee_Type eq 'C' or employee_Type eq 'T' or employee_Type eq 'S' )", query);
        var member = Assert.Single(team);
        // Team rows are read from ID, FullName and JobTitle.
        Assert.Equal((7, "Ann Peters", "Engineer"), (member.Id, member.Name, member.JobTitle));
    }

    [Fact]
    public async Task Search_DoublesQuotes_AndTheNextPageContinuesWithTheSkipToken()
    {
        // Every request gets this page, whose __next carries skiptoken 3L.
        _client.Reply = _ => Page("{\"ID\":3,\"FullName\":\"Sean O'Brien\",\"JobTitleDescription\":\"Sales\"}",
            "http://127.0.0.1:5080/services/calvetro.entity.rest.svc/Resource?$skiptoken=3L");

        var found = await _repository.SearchEmployees("O'Brien");
        // The next-page search sends the same filter again and adds the skiptoken taken from the
        // first reply.
        await _repository.SearchNextEmployees("O'Brien");

        var first = SentQuery(0);
        // The apostrophe in the search text is doubled in the OData literal.
        Assert.Contains("substringof('O''Brien', FullName)", first);
        Assert.Contains("$top=20", first);
        Assert.DoesNotContain("$skiptoken", first);
        Assert.Contains("$skiptoken=3L", SentQuery(1));
        // Search rows take the job title from JobTitleDescription, not JobTitle.
        Assert.Equal(("Sean O'Brien", "Sales"), (found.Single().Name, found.Single().JobTitle));
    }

    [Fact]
    public async Task RecentPeople_ComeTwentyAtATime_AndTheLastPageEndsTheSkipToken()
    {
        // Requests carrying a skiptoken get a last page with no __next; any other request gets a
        // first page pointing on to skiptoken 1L.
        _client.Reply = request => request.Uri.ToString().Contains("skiptoken")
            ? Page("{\"ID\":2,\"Name\":\"Bo\",\"JobTitle\":\"Driver\"}")
            : Page("{\"ID\":1,\"Name\":\"Al\",\"JobTitle\":\"Cook\"}", "http://127.0.0.1:5080/x?$skiptoken=1L");

        var first = await _repository.GetRecentEmployees();
        var second = await _repository.GetNextRecentEmployees();
        // After a page without __next, the next-page call sends nothing and returns an empty list,
        // so only two requests are made.
        Assert.Empty(await _repository.GetNextRecentEmployees());

        Assert.Contains("/RecentPeopleList?$top=20", SentQuery(0));
        Assert.Contains("$skiptoken=1L", SentQuery(1));
        Assert.Equal(2, _client.Sent.Count);
        Assert.Equal("Al", first.Single().Name);
        // Recent rows take the name from Name, not FullName.
        Assert.Equal((2, "Bo", "Driver"), (second.Single().Id, second.Single().Name, second.Single().JobTitle));
    }

    [Fact]
    public async Task Employee_IsReadByIdIntoTheCardsFields()
    {
        // One row holding every field the card shows, under the server's names.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ID\":5,\"FullName\":\"Cas Vos\",\"JobTitleDescription\":\"Lead\",\"EmailWork\":\"cas@example.com\"," +
                             "\"PhoneWork\":\"010\",\"PhoneWorkMobile\":\"06\",\"ManagerId\":9,\"ManagerFullName\":\"Dee\",\"ManagerJobTitleDescription\":\"Head\",\"SubordinatesCount\":2}]}}";

        var employee = await _repository.GetEmployee(5);

        Assert.Contains("/Resource?", SentQuery(0));
        Assert.Contains("ID eq 5", SentQuery(0));
        // EmailWork, PhoneWork and PhoneWorkMobile land in EmailAddress, PhoneNumber and
        // MobilePhoneNumber.
        Assert.Equal(("Cas Vos", "Lead", "cas@example.com", "010", "06"),
            (employee.Name, employee.JobTitle, employee.EmailAddress, employee.PhoneNumber, employee.MobilePhoneNumber));
        // Manager fields keep their names, except that ManagerJobTitleDescription becomes
        // ManagerJobTitle.
        Assert.Equal((9, "Dee", "Head", 2), (employee.ManagerId, employee.ManagerFullName, employee.ManagerJobTitle, employee.SubordinatesCount));
    }
}
