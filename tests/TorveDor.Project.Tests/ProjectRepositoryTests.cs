/*
 * Runs ProjectRepository against a real SynergyDataSource whose connection hands each request to a
 * FakeRestClient. Each test sets Reply to an OData body, makes one or two repository calls, and
 * checks the unescaped URI that was sent and the items built from the reply. Page builds the reply
 * bodies, including the __next link that a later paged call continues from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources;
using CyveTix.Helpers;
using CyveTix.Repositories;
using CyveTix.Tests;
using TorveDor.Project.Repositories;
using Xunit;

namespace TorveDor.Project.Tests;

/// <summary>
/// The project repository's queries against the server's entity service, through the real data
/// source, and the list items it makes of the replies.
/// </summary>
public class ProjectRepositoryTests
{
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly ProjectRepository _repository;

    public ProjectRepositoryTests()
    {
        var connection = new FakeConnection("http://127.0.0.1:5080", _client);
        // The repository has no other dependency, so the data source is the only path to the
        // client.
        _repository = new ProjectRepository(new SynergyDataSource(connection, new TranslationEngine(), new FakeReachability(), null));
    }

    /// <summary>
    /// Wraps the given rows in an OData "d.results" body. When next is given, it adds a "__next"
    /// link, as a server does when more rows remain. For example, Page("{}", "u") gives
    /// {"d":{"results":[{}],"__next":"u"}}.
    /// </summary>
    private static string Page(string rows, string next = null) =>
        "{\"d\":{\"results\":[" + rows + "]" + (next == null ? "" : ",\"__next\":\"" + next + "\"") + "}}";

    /// <summary>
    /// Unescapes the URI of the request at that position, so filters can be matched as plain text.
    /// </summary>
    private string SentQuery(int index) => Uri.UnescapeDataString(_client.Sent[index].Uri.ToString());

    [Fact]
    public async Task PersonalList_ByName_AsksForTheResourcesProjectsByDescription_WithTheCallersFilters()
    {
        _client.Reply = _ => Page("{\"ProjectNumber\":\"P-1\",\"ProjectDescription\":\"Bridge\",\"FromDate\":\"/Date(1577836800000)/\",\"Status\":\"A\",\"IsProjectManager\":true}");

        var items = await _repository.GetPersonalProjectList(42, SortingOption.NameAscending, false,
            new List<IFilter> { new BoolFilter("and", "IsProjectManager", true) }, false);

        var query = SentQuery(0);
        Assert.Contains("/services/calvetro.entity.rest.svc/ProjectMember", query);
        Assert.Contains("ResourceID eq 42", query);
        Assert.Contains("IsProjectManager eq true", query);
        // NameAscending sorts on ProjectDescription, and isDescending false gives asc. The first
        // page is capped at 20 rows.
        Assert.Contains("$orderby=ProjectDescription asc", query);
        Assert.Contains("$top=20", query);
        var item = Assert.Single(items);
        // StartDate is compared by its Date part, so the time of day from the server value does
        // not matter.
        Assert.Equal(("P-1", "Bridge", "A", new DateTime(2020, 1, 1)), (item.ProjectNumber, item.ProjectDescription, item.Status, item.StartDate.Value.Date));
    }

    [Fact]
    public async Task PersonalList_SortsOnTheChosenColumn_AndTheNextPageContinuesWithTheSkipToken()
    {
        // Every reply carries a __next link with skip token 7L, which a following call with isNext
        // true must reuse.
        _client.Reply = _ => Page("{\"ProjectNumber\":\"P-2\"}", "http://127.0.0.1:5080/x?$skiptoken=7L");

        // The order matters: the first call, with isNext false, stores the __next link, and the
        // second, with isNext true, continues from it.
        await _repository.GetPersonalProjectList(1, SortingOption.EndDate, true, null, false);
        await _repository.GetPersonalProjectList(1, SortingOption.ProjectNo, false, null, true);

        // EndDate maps to the UntilDate column, and isDescending true gives desc. A first page
        // carries no skip token.
        Assert.Contains("$orderby=UntilDate desc", SentQuery(0));
        Assert.DoesNotContain("$skiptoken", SentQuery(0));
        Assert.Contains("$orderby=ProjectNumber asc", SentQuery(1));
        Assert.Contains("$skiptoken=7L", SentQuery(1));
    }

    [Fact]
    public async Task PersonalList_WithASortingItHasNoColumnFor_ThrowsBeforeAsking()
    {
        // Summary has no matching column, so the call throws before any request is built. Sent
        // stays empty.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() =>
            _repository.GetPersonalProjectList(1, SortingOption.Summary, false, null, false));
        Assert.Empty(_client.Sent);
    }

    [Fact]
    public async Task Search_DoublesQuotes_AndReadsTheDescription()
    {
        _client.Reply = _ => Page("{\"ProjectNumber\":\"P-3\",\"Description\":\"O'Neil road\"}");

        var found = await _repository.SearchProject("O'Neil", false);

        var query = SentQuery(0);
        Assert.Contains("/services/calvetro.entity.rest.svc/Project?", query);
        // The apostrophe is doubled, as OData string literals require, and the search is a
        // substringof on Description.
        Assert.Contains("substringof('O''Neil', Description)", query);
        // Search asks only for these four fields, and Description is read into ProjectDescription.
        Assert.Contains("$select=ProjectNumber,Description,StartDate,EndDate", query);
        Assert.Equal(("P-3", "O'Neil road"), (found.Single().ProjectNumber, found.Single().ProjectDescription));
    }

    [Fact]
    public async Task Members_OfAProject_AreReadInResourceOrder()
    {
        _client.Reply = _ => Page("{\"ResourceID\":7,\"ResourceFullName\":\"Ann Peters\",\"ResourceJobTitle\":\"Engineer\",\"IsProjectManager\":true}");

        var members = await _repository.GetMembers("P-1");

        var query = SentQuery(0);
        Assert.Contains("/ProjectMember?", query);
        Assert.Contains("ProjectNumber eq 'P-1'", query);
        // Members come back sorted by ResourceID.
        Assert.Contains("$orderby=ResourceID", query);
        var member = Assert.Single(members);
        Assert.Equal((7, "Ann Peters", "Engineer", true), (member.ResourceID, member.ResourceFullName, member.ResourceJobTitle, member.IsProjectManager));
    }

    [Fact]
    public async Task Project_IsReadByNumber_AndAMissingMemberFlagAndManagerReadAsNone()
    {
        // The reply row has no member or manager fields, so both must read as their defaults.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ProjectNumber\":\"P-1\",\"Description\":\"Bridge\",\"Status\":\"A\",\"ParentProject\":\"P-0\",\"ParentProjectName\":\"Roads\"}]}}";

        var project = await _repository.GetProject("P-1");

        Assert.Contains("/Project?", SentQuery(0));
        Assert.Contains("ProjectNumber eq 'P-1'", SentQuery(0));
        // Status is also used as StatusDescription, and ParentProjectName is read into
        // ParentProjectDescription.
        Assert.Equal(("Bridge", "A", "A", "P-0", "Roads"), (project.Description, project.Status, project.StatusDescription, project.ParentProject, project.ParentProjectDescription));
        Assert.Equal((false, 0), (project.Member, project.ProjectManager));
    }

    [Fact]
    public async Task ChildProjects_OfAParent_ComeTwentyAtATime()
    {
        _client.Reply = _ => Page("{\"ProjectNumber\":\"P-1.1\",\"Description\":\"Pillar\"}");

        var children = await _repository.GetChildProjects("P-1", false);

        Assert.Contains("/ProjectChildren?", SentQuery(0));
        Assert.Contains("ParentProject eq 'P-1'", SentQuery(0));
        // Child projects are paged 20 at a time, filtered on ParentProject.
        Assert.Contains("$top=20", SentQuery(0));
        Assert.Equal(("P-1.1", "Pillar"), (children.Single().ProjectNumber, children.Single().ProjectDescription));
    }
}
