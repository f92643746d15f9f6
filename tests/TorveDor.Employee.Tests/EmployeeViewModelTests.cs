/*
 * Holds the shared helpers for the employee view-model tests, along with the tests for the list,
 * team and chat-picker screens. The repository records every call as a readable string and answers
 * list calls from a page function fed the running call count. The proxy class builds any interface
 * that answers listed members by name and everything else with empty values. The test class
 * constructor sets up Forms, the theme resources and a fresh IoC container; other test classes run
 * it too, and the Collection attribute keeps them from running side by side on that shared state.
 * Each test opens a view model with Attach and checks the call log and the groups or paging it
 * produced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.Models.Chat;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using TorveDor.Employee.Controls.CellModels;
using TorveDor.Employee.Handlers;
using TorveDor.Employee.Models;
using TorveDor.Employee.Repositories;
using TorveDor.Employee.ViewModels;
using DryIoc;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Employee.Tests;

/// <summary>
/// Answers from lists the test sets, and records each call by name and argument.
/// </summary>
public class FakeEmployeeRepository : IEmployeeRepository
{
    /// <summary>
    /// Every method except UploadProfilePicture adds an entry here, in call order.
    /// </summary>
    public List<string> Calls { get; } = new List<string>();
    public EmployeeItem Employee { get; set; }
    public List<EmployeeListItem> Team { get; set; } = new List<EmployeeListItem>();
    /// <summary>
    /// Receives the number of calls made so far, including this one and any employee or team calls,
    /// so the first call gets 1.
    /// </summary>
    public Func<int, List<EmployeeListItem>> Page { get; set; } = _ => new List<EmployeeListItem>();

    private Task<List<EmployeeListItem>> Answer(string call)
    {
        Calls.Add(call);
        // The count is read after the call is logged.
        return Task.FromResult(Page(Calls.Count));
    }

    public Task<List<EmployeeListItem>> GetRecentEmployees() => Answer("recent");
    public Task<List<EmployeeListItem>> GetNextRecentEmployees() => Answer("next recent");
    public Task<List<EmployeeListItem>> SearchEmployees(string query) => Answer("search " + query);
    public Task<List<EmployeeListItem>> SearchNextEmployees(string query) => Answer("next search " + query);

    /// <summary>
    /// Returns the same Employee object for any id; only the log shows which id was asked for.
    /// </summary>
    public Task<EmployeeItem> GetEmployee(int resId)
    {
        Calls.Add("employee " + resId);
        return Task.FromResult(Employee);
    }

    /// <summary>
    /// Returns Team for any id; the log entry shows whose team was asked for.
    /// </summary>
    public Task<List<EmployeeListItem>> GetTeam(int personId)
    {
        Calls.Add("team " + personId);
        return Task.FromResult(Team);
    }

    public void RegisterEmployeeOpened(int id) => Calls.Add("opened " + id);
    /// <summary>
    /// Always reports failure and logs nothing.
    /// </summary>
    public Task<bool> UploadProfilePicture(string fileName, Stream file, int resid, IUploadProgress progressListener) => Task.FromResult(false);
    public void Cancel() => Calls.Add("cancel");
}

/// <summary>
/// An interface's stand-in that answers from Answers by member name, else with default values
/// (completed tasks).
/// </summary>
public class Stub<T> : DispatchProxy where T : class
{
    /// <summary>
    /// Keyed by method name, so overloads share one answer and property getters use their get_
    /// names.
    /// </summary>
    private Dictionary<string, object> _answers;

    public static T With(Dictionary<string, object> answers = null)
    {
        // The proxy is both a T and a Stub<T>; casting through object reaches it as the Stub so
        // its answers can be set.
        var proxy = Create<T, Stub<T>>();
        ((Stub<T>)(object)proxy)._answers = answers ?? new Dictionary<string, object>();
        return proxy;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        // A listed answer is returned as is, so it must fit the member's return type.
        if (_answers.TryGetValue(method.Name, out var answer))
            return answer;
        var type = method.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        // For Task<X> this builds Task.FromResult<X>(null) by reflection; reflection turns the
        // null into a zero value when X is a value type.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { null });
        // Other value types get their default instance; void and reference types get null.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

/// <summary>
/// The list, team and chat screens' rules: which people they ask for, how they group and page
/// them, and what a tap hands on.
/// </summary>
[Collection("IoC")]
public class EmployeeViewModelTests
{
    private readonly FakeEmployeeRepository _repository = new FakeEmployeeRepository();

    public EmployeeViewModelTests()
    {
        // Forms.Init runs before any view model or cell is created in these tests.
        Forms.Init(new Android.App.Activity(), null);
        var resources = new Application().Resources.MergedDictionaries;
        resources.Add(new CyveTix.App.Themes.Values());
        resources.Add(new CyveTix.App.Themes.LightTheme());
        // A new container each time drops registrations left by an earlier test; the image engine
        // proxy is the only one added here.
        CyveTix.App.IoC.Container = new DryIoc.Container();
        CyveTix.App.IoC.Container.RegisterInstance(Stub<CyveTix.DataSources.Interfaces.IImageEngine>.With());
    }

    /// <summary>
    /// For example, People(3, 5) gives ids 5, 6 and 7, named P5, P6 and P7.
    /// </summary>
    private static List<EmployeeListItem> People(int count, int from = 1) =>
        Enumerable.Range(from, count).Select(i => new EmployeeListItem { Id = i, Name = "P" + i }).ToList();

    /// <summary>
    /// Manager name and job title are fixed; only the id, the subordinate count and the manager id
    /// vary.
    /// </summary>
    private static TeamMonitorItem Person(int id, int subordinates, int? managerId) =>
        new TeamMonitorItem { ResourceId = id, SubordinateCount = subordinates, ManagerId = managerId, ManagerFullName = "Boss", ManagerJobTitle = "Head" };

    private TeamViewModel OpenTeam(TeamMonitorItem person)
    {
        var team = new TeamViewModel(null, _repository) { Parameter = person };
        // Attach loads the team and builds its groups.
        team.Attach(null);
        return team;
    }

    [Fact]
    public void Team_OfSomeoneWithoutSubordinates_IsTheirManagersTeamUnderTheManager()
    {
        _repository.Team = People(2);

        // Person 5 has no subordinates and manager 9, so the team asked for is manager 9's.
        var team = OpenTeam(Person(5, 0, 9));

        Assert.Equal("team 9", Assert.Single(_repository.Calls));
        Assert.Equal(new[] { "Manager", "Team" }, team.EmployeeList.Select(g => g.GroupHeader));
        var manager = Assert.Single(team.EmployeeList[0]);
        // The manager row comes from the person's own manager fields, not from the repository.
        Assert.Equal((9, "Boss", "Head", "Manager"), (manager.Id, manager.FullName, manager.JobTitle, manager.AnalyticsRoleDescription));
        Assert.All(team.EmployeeList[1], cell => Assert.Equal("TeamMember", cell.AnalyticsRoleDescription));
    }

    [Fact]
    public void Team_OfAManager_IsTheirSubordinates_AndNoManagerRowWithoutAManager()
    {
        _repository.Team = People(3);

        // Person 5 has three subordinates and manager id 0; person 6 has none and no manager.
        var withSubordinates = OpenTeam(Person(5, 3, 0));
        var withoutManager = OpenTeam(Person(6, 0, null));

        // With subordinates, the person's own team is asked for; with neither subordinates nor a
        // manager, their own id is used too.
        Assert.Equal(new[] { "team 5", "team 6" }, _repository.Calls);
        var subordinates = Assert.Single(withSubordinates.EmployeeList);
        Assert.Equal("Subordinates", subordinates.GroupHeader);
        Assert.All(subordinates, cell => Assert.Equal("Subordinate", cell.AnalyticsRoleDescription));
        // Without a manager there is no manager group, only the team.
        Assert.Equal("Team", Assert.Single(withoutManager.EmployeeList).GroupHeader);
    }

    [Fact]
    public void EmployeeList_PagesUntilAShortPage_ThenAsksNoMore()
    {
        // Call 1 returns a full page of 20; call 2 returns 13 people with ids 21 to 33, a short
        // page.
        _repository.Page = call => call == 1 ? People(20) : People(13, 21);
        var list = new EmployeeListViewModel(null, _repository);
        list.Attach(null);

        // A full first page leaves the list open for more.
        Assert.False(list.IsEndOfList);
        list.NextPageCommand.Execute(null);
        // The short second page marks the end.
        Assert.True(list.IsEndOfList);
        // Executed once more after the end; the call log shows nothing more was asked for.
        list.NextPageCommand.Execute(null);

        Assert.Equal(new[] { "recent", "next recent" }, _repository.Calls);
        // 20 from the first page plus 13 from the second.
        Assert.Equal(33, list.EmployeeList.Count);
        Assert.False(list.NoDataFound);
    }

    [Fact]
    public void ChatHandler_OpensThePicker_WhoseTeamTabUsesTheSignedInUser_AndHandsOnTheTappedEmployee()
    {
        _repository.Employee = new EmployeeItem { Id = 5, SubordinatesCount = 0, ManagerId = 9, ManagerFullName = "Boss" };
        _repository.Team = People(2, 30);
        // The picker reads the signed-in user's resource id 5 from UserInfo.
        var chat = new ChatAddEmployeeViewModel(_repository, Stub<IApplicationInfo>.With(new Dictionary<string, object> { ["get_UserInfo"] = new UserInfo { ResourceId = 5 } }));
        // Registered so the handler finds this instance when it opens the picker.
        CyveTix.App.IoC.Container.RegisterInstance<IChatAddEmployeeViewModel>(chat);
        var handler = new EmployeeChatHandler();
        (object Sender, EntityResult Result) picked = default;
        // Keeps the last sender and result the handler raises.
        handler.EntityHandled += (sender, result) => picked = (sender, result);
        handler.SelectEntity(Stub<INavigationService>.With());

        // Attach loads the recent list; selecting segment 0 switches to the team tab, which loads
        // the signed-in user and then, because they have no subordinates, their manager 9's team.
        chat.Attach(null);
        chat.Segments.SelectSegment(0);

        // Distinct is used because the same call may be logged more than once; the order of first
        // appearance is still checked.
        Assert.Equal(new[] { "recent", "employee 5", "team 9" }, _repository.Calls.Distinct());
        Assert.True(chat.IsTeamVisible);
        Assert.False(chat.IsRecentVisible);
        Assert.Equal(new[] { "Manager", "Team" }, chat.TeamList.Select(g => g.GroupHeader));

        // Taps the first member of the Team group, id 30.
        chat.TapCommand.Execute(chat.TeamList[1][0]);
        Assert.Same(handler, picked.Sender);
        // The handler, not the picker, is the sender, and the id arrives as a string typed as an
        // employee attachment.
        Assert.Equal(("30", ChatAttachmentType.Employee), (picked.Result.Identifier, picked.Result.Type));
    }
}
