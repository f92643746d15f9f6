/*
 * Checks the survey list screen in week mode and day mode. List builds SurveyListViewModel over a
 * SurveyRepository fed by _client, with one MemorySettings shared by the core and survey settings
 * sources. The tip list of the core source holds SurveyCalendarModes. Row renders a survey row
 * whose start date is in dd-MM-yyyy form or null, with a new RequestID each time and free field 1
 * set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Tests;
using TorveDor.Request.HourEntry.Controls.CellModels;
using TorveDor.Survey.Controls.CellModels;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using Xunit;

namespace TorveDor.Survey.Tests;

[Collection("IoC")]
public class SurveyListTests : IDisposable
{
    private readonly FormsHost _host = new FormsHost();
    private readonly FakeRestClient _client = new FakeRestClient();
    /// <summary>
    /// One settings store for each test, so preferences written before List runs are the ones the
    /// view model reads.
    /// </summary>
    private readonly MemorySettings _settings = new MemorySettings();

    public void Dispose() => _host.Dispose();

    private SurveyListViewModel List()
    {
        var repository = new SurveyRepository(new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), null, new TestApplicationInfo(502.2), null);
        var core = new SettingsDataSource(_settings);
        core.TipsRead = new System.Collections.Generic.List<string> { "SurveyCalendarModes" };
        var list = new SurveyListViewModel(Answering.Create<INavigationService>(out _), new SurveySettingsDataSource(_settings), repository, new TestApplicationInfo(502.2), _settings, core);
        list.Attach(null);
        return list;
    }

    private static string Row(string name, DateTime? start, bool detailed = true) =>
        $"{{\"SurveyHeaderID\":\"7\",\"RequestDescription\":\"{name}\",\"SurveyDescription\":\"Visit\",\"AccountName\":\"{name} BV\",\"RequestID\":\"{Guid.NewGuid()}\",\"SurveyStarted\":true," +
        $"\"SurveyStartdate\":{(start == null ? "null" : $"\"{start:dd-MM-yyyy} 10:00:00\"")},\"UseSurveyFreeField1\":\"Gold\"}}";

    [Fact]
    public async Task TheWeekShowsEachSurveyOnItsStartDayAndNothingPlannedOnTheOtherDaysAndWarnsOfSurveysWithoutAStart()
    {
        var today = DateTime.Today;
        // Three rows: one starting today, one with no start date, and one from a year ago.
        _client.Reply = _ => "{\"d\":{\"results\":[" + Row("Harbour", today) + "," + Row("Dock", null) + "," + Row("Last year", today.AddYears(-1)) + "]}}";

        var list = List();
        // Week mode shows seven day groups.
        await FormsHost.Until(() => list.SurveyList.Count == 7);

        // The row with no start date produces exactly one warning alert.
        Assert.Contains("without a start date", _host.Alerts.Single());
        // Only today's group holds a survey; every other day shows NothingPlanned, so the year-old
        // row appears in no group.
        var day = list.SurveyList.Single(g => g.StartDate.Date == today);
        var survey = Assert.IsType<SurveyListCellModel>(day.Single());
        Assert.Equal(("Harbour", "Visit"), (survey.Name, survey.Description));
        // Without the detailed style the cell does not show the account.
        Assert.False(survey.HasAccount);
        Assert.All(list.SurveyList.Where(g => g != day), g => Assert.IsType<NothingPlannedCellModel>(g.Single()));
    }

    [Fact]
    public async Task TheDetailedStyleAndDayModeAreKeptInTheSettingsAndShowOnlyTheChosenDayWithTheAccount()
    {
        // Written before List runs, so the view model starts in day mode with the CellStyle and
        // Group choices stored in the survey preferences.
        _settings.SetStringValue("SurveyWeeklistSorting", "day");
        new SurveySettingsDataSource(_settings).SurveyPreferences = new CyveTix.App.Controls.ViewModels.FilterSettings
        {
            SelectedFilters = { ["CellStyle"] = 1, ["Group"] = 1 }
        };
        var today = DateTime.Today;
        _client.Reply = _ => "{\"d\":{\"results\":[" + Row("Harbour", today) + "," + Row("Tomorrow", today.AddDays(1)) + "]}}";

        var list = List();
        // JumpToDate picks today, so only today's row is shown and the row dated tomorrow is not.
        list.JumpToDate = today;
        await FormsHost.Until(() => list.SurveyList.Count == 1 && list.SurveyList[0].StartDate.Date == today);

        var survey = Assert.IsType<SurveyListCellModel>(list.SurveyList.Single().Single());
        Assert.True(survey.HasAccount);
        // The detailed style shows free field 1 with the value from the row.
        Assert.True(survey.HasFreeField1);
        Assert.Equal("Gold", survey.SurveyFreeField1);
        // A new settings source over the same store reads UseGrouped as false after the list has
        // loaded.
        Assert.False(new SurveySettingsDataSource(_settings).UseGrouped);
    }

    [Fact]
    public async Task TheDayModeShowsTodaysSurveys()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[" + Row("Harbour", DateTime.Today) + "]}}";

        var list = List();
        await FormsHost.Until(() => list.SurveyList.Count == 7);
        // Switching from the seven-day week to day mode leaves only today's group.
        list.DayModeCommand.Execute(null);
        await FormsHost.Until(() => list.SurveyList.Count == 1);

        Assert.Equal("Harbour", Assert.IsType<SurveyListCellModel>(list.SurveyList.Single().Single()).Name);
    }
}
