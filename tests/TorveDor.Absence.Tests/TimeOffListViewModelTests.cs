/*
 * Tests how the time-off list view model fills itself when attached: groups by start year, the
 * balance shown in the title bar, and the state when no time-off request type is configured. An
 * in-memory repository returns a fixed page and balance and counts list calls, so a test can prove
 * that no list was asked for. Forms, the colour and layout resources, and a fresh container are
 * set up in the constructor before each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using DryIoc;
using TorveDor.Absence.Models;
using TorveDor.Absence.Repositories;
using TorveDor.Absence.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Absence.Tests;

/// <summary>
/// Time-off requests and a balance held in memory; counts the list calls.
/// </summary>
public class MemoryTimeOff : ITimeOffRepository
{
    /// <summary>
    /// The first page returned. The next page is always empty, so one page is the whole list.
    /// </summary>
    public List<AbsenceItem> Page { get; set; } = new List<AbsenceItem>();

    /// <summary>
    /// Counts first-page and next-page calls together. The test without a request type expects
    /// zero.
    /// </summary>
    public int ListCalls { get; private set; }

    public Task<List<AbsenceItem>> GetTimeOffList() { ListCalls++; return Task.FromResult(Page); }

    public Task<List<AbsenceItem>> GetNextTimeOffList() { ListCalls++; return Task.FromResult(new List<AbsenceItem>()); }

    /// <summary>
    /// A fixed balance of 12.5 with unit "days". The title expects "12.5 DAYS LEFT", so the unit is
    /// upper-cased.
    /// </summary>
    public Task<TimeOffBalance> GetTimeOffBalance() => Task.FromResult(new TimeOffBalance { Balance = 12.5, Unit = "days", Year = 2026 });

    public Task<TimeOffDuration> GetTimeOffDuration(DateTime startDate, DateTime endDate, DateTime startTime, DateTime endTime) => Task.FromResult<TimeOffDuration>(null);

    public void Cancel() { }
}

/// <summary>
/// The time-off list as it opens: its year groups, its balance, and the screen without a request type.
/// </summary>
[Collection("Absence")]
public class TimeOffListViewModelTests
{
    private readonly MemoryTimeOff _repository = new MemoryTimeOff();

    public TimeOffListViewModelTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "GreenMedium", Color.Green }, { "RedMedium", Color.Red }, { "Yellow", Color.Yellow }, { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } }
        };
        IoC.Container = new Container();
    }

    [Fact]
    public void TheListOpensGroupedByStartYearWithTheBalanceInTheTitle()
    {
        _repository.Page = new List<AbsenceItem>
        {
            new AbsenceItem { Description = "Summer", StartDate = new DateTime(2026, 7, 6), DurationInDays = -5 },
            new AbsenceItem { Description = "Undated" },
            new AbsenceItem { Description = "Spring", StartDate = new DateTime(2026, 4, 1), DurationInDays = -1 },
            new AbsenceItem { Description = "Winter", StartDate = new DateTime(2025, 12, 24), DurationInDays = -2 }
        };
        // Navigation is null because attaching the list never navigates.
        var list = new TimeOffListViewModel(_repository, null, FakeApplicationInfo.Create("12", "13"));

        // Attaching loads the list and balance straight away. The fake tasks are already complete,
        // so the checks can run without waiting.
        list.Attach(null);

        // The undated item appears in no group, and the year headers run newest first.
        Assert.Equal(new[] { "2026", "2025" }, list.TimeOffList.Select(g => g.GroupHeader));
        Assert.Equal(new[] { "Summer", "Spring" }, list.TimeOffList[0].Select(c => c.Description));
        // The group sub-header is the balance unit upper-cased, "days" becoming "DAYS".
        Assert.Equal("DAYS", list.TimeOffList[0].GroupSubHeader);
        // The empty next page leaves the list marked as ended.
        Assert.True(list.IsEndOfList);
        Assert.True(list.ListVisible);
        Assert.True(list.AddButton.IsVisible);
        Assert.Equal("12.5 DAYS LEFT", list.Titlebar.SubTitle);
    }

    [Fact]
    public void WithoutATimeOffRequestTypeTheScreenOnlySaysSo()
    {
        // A null time-off type makes Attach skip loading: the list and Add button stay hidden and
        // only the message shows.
        var list = new TimeOffListViewModel(_repository, null, FakeApplicationInfo.Create(null, "13"));

        list.Attach(null);

        Assert.Equal(0, _repository.ListCalls);
        Assert.False(list.AddButton.IsVisible);
        Assert.False(list.ListVisible);
        Assert.True(list.MessageVisible);
        Assert.Equal("No default time off request type has been specified.", list.Message);
    }
}
