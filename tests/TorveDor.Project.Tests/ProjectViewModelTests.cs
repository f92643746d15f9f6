/*
 * Checks the chat's project picker and the project member list against FakeProjectRepository. That
 * repository returns lists the test sets and logs each call as one string, such as "personal 5
 * NameAscending IsProjectManager eq true False", so tests assert on exactly what was requested.
 * Stub<T> covers every other interface: it answers by member name or with default values, and
 * records each call. The constructor starts Forms, merges the theme dictionaries into a new
 * Application's resources, and replaces the static IoC container with one holding a stubbed image
 * engine. The "IoC" collection serialises these tests with the others that swap that container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models.Chat;
using CyveTix.Helpers;
using CyveTix.Models;
using CyveTix.Repositories;
using CyveTix.Synergy.Interfaces;
using DryIoc;
using TorveDor.Project.Handlers;
using TorveDor.Project.Models;
using TorveDor.Project.Repositories;
using TorveDor.Project.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Project.Tests;

/// <summary>
/// Answers from lists the test sets, and records each call with the arguments that matter.
/// </summary>
public class FakeProjectRepository : IProjectRepository
{
    public List<string> Calls { get; } = new List<string>();
    public List<ProjectListItem> Projects { get; set; } = new List<ProjectListItem>();
    public List<MemberItem> Members { get; set; } = new List<MemberItem>();
    /// <summary>While set, the personal list fails with it, as when the server can't be reached.</summary>
    public Exception Failure { get; set; }

    public Task<List<ProjectListItem>> GetPersonalProjectList(int resourceId, SortingOption sortingOption, bool isDescending, List<IFilter> filters, bool isNext)
    {
        // The log entry holds the resource id, sort, comma-joined filters and isNext. With no
        // filters the filter part is empty, leaving two spaces: "personal 5 NameAscending  False".
        Calls.Add($"personal {resourceId} {sortingOption} {string.Join(",", filters?.Select(f => f.ToString()) ?? new string[0])} {isNext}");
        // While Failure is set, the call returns a faulted task instead of the list, so the
        // picker's error path can be driven.
        return Failure != null ? Task.FromException<List<ProjectListItem>>(Failure) : Task.FromResult(Projects);
    }

    public Task<List<ProjectListItem>> SearchProject(string query, bool isNext)
    {
        Calls.Add($"search {query} {isNext}");
        return Task.FromResult(Projects);
    }

    public Task<List<MemberItem>> GetMembers(string projectNumber)
    {
        Calls.Add("members " + projectNumber);
        return Task.FromResult(Members);
    }

    /// <summary>
    /// These members answer from the same lists or with nothing and log no call, because no test
    /// here asserts on them.
    /// </summary>
    public Task<List<ProjectListItem>> GetChildProjects(string projectNumber, bool isNext) => Task.FromResult(Projects);
    public Task<ProjectItem> GetProject(string projectNumber) => Task.FromResult<ProjectItem>(null);
    public void RegisterProjectOpened(string identifier) { }
    public void Cancel() { }
}

/// <summary>
/// An interface's stand-in that answers from Answers by member name, else with default values
/// (completed tasks), and records each call.
/// </summary>
public class Stub<T> : DispatchProxy where T : class
{
    /// <summary>
    /// The answers are keyed by method name, so a property is answered under its getter name, such
    /// as "get_UserInfo".
    /// </summary>
    private Dictionary<string, object> _answers;
    public List<string> Calls { get; } = new List<string>();

    public static T With(Dictionary<string, object> answers = null)
    {
        var proxy = Create<T, Stub<T>>();
        ((Stub<T>)(object)proxy)._answers = answers ?? new Dictionary<string, object>();
        return proxy;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        // Records the method name and its arguments separated by spaces. For example,
        // NavigateToEntity("Resource", 8) is logged as "NavigateToEntity Resource 8".
        Calls.Add(method.Name + " " + string.Join(" ", args ?? new object[0]));
        // A configured answer is returned exactly as given, for any return type.
        if (_answers.TryGetValue(method.Name, out var answer))
            return answer;
        var type = method.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        // The T of a Task<T> is known only at run time, so Task.FromResult<T> is built by
        // reflection and called with null.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { null });
        // Value types get their default instance, while void and reference types get null.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

/// <summary>
/// The chat picker's and the member list's rules: which projects and members they ask for, and
/// what a tap hands on.
/// </summary>
[Collection("IoC")]
public class ProjectViewModelTests
{
    private readonly FakeProjectRepository _repository = new FakeProjectRepository();

    public ProjectViewModelTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        var resources = new Application().Resources.MergedDictionaries;
        resources.Add(new CyveTix.App.Themes.Values());
        resources.Add(new CyveTix.App.Themes.LightTheme());
        CyveTix.App.IoC.Container = new DryIoc.Container();
        CyveTix.App.IoC.Container.RegisterInstance(Stub<CyveTix.DataSources.Interfaces.IImageEngine>.With());
    }

    [Fact]
    public void ChatHandler_OpensThePicker_WhoseListsAreTheUsersProjectsByName_AndHandsOnTheTappedProject()
    {
        // Every picker test starts from the same picker: resource 5, with one project "P-1".
        var chat = OpenChatPicker();
        // The instance this test drives is registered before the handler opens the picker.
        CyveTix.App.IoC.Container.RegisterInstance<IChatAddProjectViewModel>(chat);
        var handler = new ProjectChatHandler();
        (object Sender, EntityResult Result) picked = default;
        handler.EntityHandled += (sender, result) => picked = (sender, result);
        handler.SelectEntity(Stub<INavigationService>.With());

        chat.Attach(null);
        chat.Segments.SelectSegment(1);

        // Distinct collapses repeated loads. The "all" list is fetched with no filter, and
        // selecting segment 1 fetches the manager list filtered on IsProjectManager.
        Assert.Equal(new[] { "personal 5 NameAscending  False", "personal 5 NameAscending IsProjectManager eq true False" }, _repository.Calls.Distinct());
        Assert.True(chat.IsManagerListVisible);
        Assert.Equal("P-1", Assert.Single(chat.AllList).ProjectNumber);

        // A tap on a manager row raises EntityHandled from the handler, carrying the project
        // number as a Project attachment.
        chat.ItemTappedCommand.Execute(chat.ManagerList[0]);
        Assert.Same(handler, picked.Sender);
        Assert.Equal(("P-1", ChatAttachmentType.Project), (picked.Result.Identifier, picked.Result.Type));
    }

    /// <summary>The chat's project picker for resource 5, whose personal list holds one project.</summary>
    private ChatAddProjectViewModel OpenChatPicker()
    {
        _repository.Projects = new List<ProjectListItem> { new ProjectListItem { ProjectNumber = "P-1", ProjectDescription = "Bridge" } };
        // The stubbed application info answers its UserInfo getter with resource 5, which is why
        // every logged call starts "personal 5".
        return new ChatAddProjectViewModel(_repository, Stub<IApplicationInfo>.With(new Dictionary<string, object> { ["get_UserInfo"] = new UserInfo { ResourceId = 5 } }));
    }

    [Fact]
    public void ChatPicker_PagesOnThroughTheManagerList_AndItsMemberTabListsTheProjectsTheUserIsOnlyAMemberOf()
    {
        var chat = OpenChatPicker();

        chat.Attach(null);
        chat.Segments.SelectSegment(1);
        // Paging on repeats the manager query with isNext True. The repository returns the same
        // single project again, and it is appended, so the manager list holds 2.
        chat.NextManagerPageCommand.Execute(null);
        chat.Segments.SelectSegment(2);

        Assert.Contains("personal 5 NameAscending IsProjectManager eq true True", _repository.Calls);
        Assert.Equal(2, chat.ManagerList.Count);
        // The member tab, segment 2, asks for the projects where IsProjectManager is false.
        Assert.Equal("personal 5 NameAscending IsProjectManager eq false False", _repository.Calls.Last());
    }

    [Fact]
    public void ChatPicker_AFailedFirstLoadOfAll_IsTriedAgainWhenAllIsTappedLater()
    {
        // a page sends its alerts to the platform only once it is shown
        Application.Current.MainPage = new ContentPage { IsPlatformEnabled = true };
        // Collects each alert's message. SetResult(false) answers the alert so the code awaiting
        // it can go on.
        var alerts = new List<string>();
        MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (_, args) => { alerts.Add(args.Message); args.SetResult(false); });
        var chat = OpenChatPicker();
        // The failure is set before Attach so the first "all" load fails. It is cleared before
        // "all" is selected again, so the retry succeeds.
        _repository.Failure = new InvalidOperationException("Server could not be reached");

        chat.Attach(null);
        _repository.Failure = null;
        chat.Segments.SelectSegment(1);
        chat.Segments.SelectSegment(0);
        MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);

        Assert.Contains("Server could not be reached", alerts);
        Assert.Equal("P-1", Assert.Single(chat.AllList).ProjectNumber);
    }

    [Fact]
    public void ChatPicker_ASearchFromTheMemberTab_ShowsItsResults()
    {
        var chat = OpenChatPicker();

        chat.Attach(null);
        chat.Segments.SelectSegment(2);
        // A search started from segment 3 sends "search Bri False" and shows its results in the
        // "all" list, with the member list hidden.
        chat.Segments.SelectSegment(3);
        chat.SearchOverlay.SearchText = "Bri";
        chat.SearchOverlay.SearchCommand.Execute(null);

        Assert.Equal("search Bri False", _repository.Calls.Last());
        Assert.True(chat.IsAllListVisible);
        Assert.False(chat.IsMemberListVisible);
    }

    [Fact]
    public void MemberList_FromTheCardsMembersTile_ListsThatProjectsMembers_AndATapOpensThePerson()
    {
        _repository.Members = new List<MemberItem>
        {
            new MemberItem { ResourceID = 7, ResourceFullName = "Ann Peters", IsProjectManager = true },
            new MemberItem { ResourceID = 8, ResourceFullName = "Bo Dirks" }
        };
        var navigation = Stub<INavigationService>.With();
        // The parameter's ProjectID decides whose members are requested: "members P-1".
        var members = new MemberListViewModel(navigation, _repository) { Parameter = new MemberMonitorItem { ProjectID = "P-1" } };

        members.Attach(null);
        members.TapCommand.Execute(members.MemberList[1]);

        Assert.Equal("members P-1", Assert.Single(_repository.Calls));
        // IsProjectManager decides each member's role: true gives "ProjectManager" and unset gives
        // "Member".
        Assert.Equal(new[] { ("Ann Peters", "ProjectManager"), ("Bo Dirks", "Member") }, members.MemberList.Select(m => (m.FullName, m.AnalyticsRoleDescription)));
        Assert.False(members.NoDataFound);
        // Tapping Bo Dirks opens the Resource entity with his ResourceID, 8.
        Assert.Contains("NavigateToEntity Resource 8", ((Stub<INavigationService>)(object)navigation).Calls);
    }
}
