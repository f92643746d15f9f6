/*
 * Builds sick-leave and time-off cell models straight from AbsenceItem values and checks the text,
 * unit, colour and visibility they expose. The constructor starts Xamarin.Forms on an Android
 * activity and installs an Application whose resources hold the four colours under the keys the
 * models look up. The boolean second argument gives the hour unit when true and the day unit
 * otherwise, as the assertions show.
 */
using System;
using CyveTix.App.Helpers;
using TorveDor.Absence.Cells.CellModels;
using TorveDor.Absence.Models;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Absence.Tests;

/// <summary>
/// What a row of the time-off and sick-leave lists shows for a request.
/// </summary>
[Collection("Absence")]
public class AbsenceCellModelTests
{
    /// <summary>
    /// Four distinct colours, so each assertion can tell which resource a model picked.
    /// </summary>
    private static readonly Color Green = Color.Green, Red = Color.Red, Yellow = Color.Yellow, Sick = Color.Purple;

    public AbsenceCellModelTests()
    {
        // Runs before each test, because xUnit builds the class once per test.
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "GreenMedium", Green }, { "RedMedium", Red }, { "Yellow", Yellow }, { "RequestTypeSickLeave", Sick } }
        };
    }

    [Fact]
    public void AnOpenSickLeaveWithoutDurationShowsSinceAndTheSickColourAndARefusalShowsItsStatus()
    {
        var start = new DateTime(2026, 3, 2);
        // No end date and no duration: the start reads as "since" the date, and the duration is
        // hidden.
        var cell = new SickLeaveListCellModel(new AbsenceItem { StartDate = start, StatusId = 2 }, false);

        Assert.Equal("since " + DateHelper.DateOnlyFromDate(start), cell.StartDate);
        Assert.False(cell.IsDurationVisible);
        Assert.Equal(Sick, cell.StatusColor);
        Assert.True(cell.IsStatusVisible);
    }

    [Fact]
    public void AClosedSickLeaveShowsItsRoundedDurationWithoutSignInTheAskedUnit()
    {
        var start = new DateTime(2026, 3, 2);
        // Both durations are negative; the shown value drops the sign, and because the flag is
        // true the hours are used, so -1.004 shows as 1.
        var cell = new SickLeaveListCellModel(new AbsenceItem { StartDate = start, EndDate = start.AddDays(1), DurationInDays = -1.5, DurationInHours = -1.004, StatusId = 1 }, true);

        Assert.Equal(DateHelper.DateOnlyFromDate(start), cell.StartDate);
        // Comparing with 1.0.ToString() keeps the expected text in the current culture.
        Assert.Equal(1.0.ToString(), cell.Duration);
        Assert.Equal("Hour", cell.DurationUnit);
        Assert.Equal(Green, cell.StatusColor);
        Assert.False(cell.IsStatusVisible);
    }

    [Fact]
    public void TimeOffRowsAreColouredByStatusAndAlwaysShowTheirDuration()
    {
        // -2.345 days is expected to show as 2.35: two decimals, without the sign.
        var refused = new TimeOffListCellModel(new AbsenceItem { StatusId = 2, DurationInDays = -2.345 }, false);
        var approved = new TimeOffListCellModel(new AbsenceItem { StatusId = 1 }, false);
        var open = new TimeOffListCellModel(new AbsenceItem { StatusId = 0, DurationInHours = 1 }, true);

        Assert.Equal(Red, refused.StatusColor);
        Assert.Equal(2.35.ToString(), refused.Duration);
        Assert.Equal("Days", refused.DurationUnit);
        Assert.Equal(Green, approved.StatusColor);
        // A request with no duration still shows its duration, as 0.
        Assert.Equal("0", approved.Duration);
        Assert.Equal(Yellow, open.StatusColor);
        Assert.Equal("Hour", open.DurationUnit);
    }
}
