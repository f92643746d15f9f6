/*
 * Opens the employee card view model with a recording repository and interface proxies that answer
 * only the members the card reads. It then checks whose record the card loads, which contact
 * buttons it builds and what its team cell passes on. Open needs the IoC container prepared first,
 * which the constructor borrows from the view-model tests class. Open also registers the
 * navigation proxy in that container before building the card.
 */
using System.Collections.Generic;
using System.Linq;
using CyveTix.App.Helpers;
using DryIoc;
using CyveTix.App.Models;
using ISettingsDataSource = CyveTix.DataSources.Interfaces.ISettingsDataSource;
using CyveTix.Models;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using TorveDor.Employee.Models;
using TorveDor.Employee.ViewModels;
using Xunit;

namespace TorveDor.Employee.Tests;

/// <summary>
/// The employee card: whose card it shows, which contact actions it offers, and what its team
/// tile hands on to the team screen.
/// </summary>
[Collection("IoC")]
public class EmployeeCardViewModelTests
{
    private readonly FakeEmployeeRepository _repository = new FakeEmployeeRepository();

    public EmployeeCardViewModelTests()
    {
        // Running that class's constructor initialises Forms, the theme resources and a fresh IoC
        // container; the Collection attribute keeps these tests from running in parallel with
        // others that share that static container.
        _ = new EmployeeViewModelTests();
    }

    private EmployeeCardViewModel Open(int person)
    {
        // Property getters are keyed by their accessor names; the signed-in user is resource 5 in
        // both user objects.
        var app = Stub<IApplicationInfo>.With(new Dictionary<string, object>
        {
            ["get_UserInfo"] = new UserInfo { ResourceId = 5 },
            ["get_CurrentUser"] = new CalvetroUser { ResourceId = 5 },
            ["get_AllowChat"] = true,
            ["get_ServerVersion"] = 502d,
        });
        // Lists that tip as already read.
        var settings = Stub<ISettingsDataSource>.With(new Dictionary<string, object> { ["get_TipsRead"] = new List<string> { "AdvertiseChatFromEmployee" } });
        var navigation = Stub<INavigationService>.With();
        CyveTix.App.IoC.Container.RegisterInstance(navigation);
        // MonitorItems gives the card one Team cell whose view model type is the team screen's
        // interface.
        var card = new EmployeeCardViewModel(_repository, Stub<IChatRepository>.With(), navigation, app, settings, Stub<IImageEngine>.With())
        {
            Parameter = person,
            MonitorItems = new List<MonitorItem> { new MonitorItem { Identifier = "Team", ViewModelType = typeof(ITeamViewModel) } }
        };
        // Attach loads the employee and builds the buttons and cells the tests inspect.
        card.Attach(null);
        return card;
    }

    [Fact]
    public void OwnCard_IsTheSignedInUsersWhenNoPersonIsGiven_AndOffersNoChatButAnEditablePhoto()
    {
        _repository.Employee = new EmployeeItem { Id = 5, Name = "Me", PhoneNumber = "010" };

        // Person 0 means no one was given, so the card falls back to the signed-in user's id 5 and
        // records the visit.
        var card = Open(0);

        Assert.Equal(new[] { "employee 5", "opened 5" }, _repository.Calls);
        Assert.Equal("Me", card.NameLabel);
        Assert.True(card.IsEditVisible);
        // With only a work phone there is one button, the call button, in column 0, and one's own
        // card has no chat button.
        Assert.Equal(new[] { 0 }, card.ActionButtons.Select(b => b.Column));
        Assert.Same(card.CallCommand, card.ActionButtons.Single().Action);
    }

    [Fact]
    public void ColleaguesCard_OffersChatFirst_AndItsTeamTileHandsTheManagerToTheTeamScreen()
    {
        _repository.Employee = new EmployeeItem { Id = 8, Name = "Ann", MobilePhoneNumber = "06", ManagerId = 9, ManagerFullName = "Boss", SubordinatesCount = 0 };

        var card = Open(8);

        Assert.False(card.IsEditVisible);
        // For a colleague with a mobile number, chat comes before call.
        Assert.Equal(new[] { card.ChatCommand, card.CallCommand }, card.ActionButtons.Select(b => b.Action));
        card.MonitorTapCommand.Execute(card.MonitorCells.Single());
        // The tapped cell's item parameters are read back into a TeamMonitorItem, showing they
        // hold the person's id, the manager's id and name, and the subordinate count.
        var team = new TeamMonitorItem { Parameters = card.MonitorCells.Single().Item.Parameters };
        Assert.Equal((8, 9, "Boss", 0), (team.ResourceId, team.ManagerId, team.ManagerFullName, team.SubordinateCount));
    }
}
