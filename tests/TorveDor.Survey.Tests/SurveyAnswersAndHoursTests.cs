/*
 * Checks the all-answers screen and the survey hour entry screen. AllAnswers serves the given
 * question JSON objects as the client's only reply and opens SurveyAllQAViewModel for header 3
 * with hours enabled. Hours answers GetSurveyHourEntries from an Answering proxy of
 * IHourEntryRepository. The tests cover grouping, the sign button, the SignCardParameter passed
 * on, and whether an hour entry is listed or opened at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Tests;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Survey.Controls.CellModels;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using Xunit;

namespace TorveDor.Survey.Tests;

[Collection("IoC")]
public class SurveyAnswersAndHoursTests : IDisposable
{
    private readonly FormsHost _host = new FormsHost();
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly INavigationService _navigation;
    private readonly Answering _navigated;
    private readonly List<object> _navigatedTo = new List<object>();

    public SurveyAnswersAndHoursTests()
    {
        _navigation = Answering.Create<INavigationService>(out _navigated);
        _navigated.Answers["NavigateTo"] = (_, args) => { _navigatedTo.Add(args[0]); return Task.CompletedTask; };
    }

    public void Dispose() => _host.Dispose();

    private SurveyAllQAViewModel AllAnswers(params string[] questions)
    {
        // Every request gets this same reply, so whatever the view model asks for, it receives
        // these questions.
        _client.Reply = _ => "{\"d\":{\"results\":[" + string.Join(",", questions) + "]}}";
        var repository = new SurveyRepository(new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), null, new TestApplicationInfo(502.2), null);
        var answers = new SurveyAllQAViewModel(_navigation, repository)
        {
            Parameter = new AllQAParameter { HeaderID = "3", AccountName = "Harbour", AccountID = Guid.NewGuid(), ProjectNumber = "PRJ-3", SurveyTypeEnterHours = true, RequestNumber = 4003 }
        };
        answers.Attach(null);
        return answers;
    }

    /// <summary>
    /// The answer is inserted raw, so callers pass a quoted string such as "Yes" or the bare
    /// literal null. The booleans are lowercased because bool.ToString gives True or False, while
    /// JSON needs true or false.
    /// </summary>
    private static string Question(string group, bool mandatory, string answer, bool inactive = false) =>
        $"{{\"SurveyHeaderID\":3,\"SurveyGroupDescription\":\"{group}\",\"QuestionDescription\":\"Q\",\"AnswerType\":1,\"AnswerMandatory\":{mandatory.ToString().ToLower()},\"QuestionInActive\":{inactive.ToString().ToLower()},\"AnswerText\":{answer}}}";

    [Fact]
    public async Task AllAnswersAreGroupedAndAnUnansweredMandatoryQuestionBlocksSigning()
    {
        // Four rows: an answered mandatory question, an open mandatory one in Equipment, an open
        // optional one, and an inactive mandatory one. Access ends up with two questions, so the
        // inactive row is left out, and the open mandatory Equipment question disables signing and
        // shows the message.
        var answers = AllAnswers(Question("Access", true, "\"Yes\""), Question("Equipment", true, "null"), Question("Access", false, "null"), Question("Access", true, "null", inactive: true));
        await FormsHost.Until(() => answers.SurveyAllQAList.Count == 2);
        Assert.Empty(_host.Alerts);

        Assert.Equal(new[] { "Access", "Equipment" }, answers.SurveyAllQAList.Select(g => g.GroupHeader));
        Assert.Equal(2, answers.SurveyAllQAList[0].Count);
        Assert.False(answers.IsSignButtonEnabled);
        Assert.True(answers.ShowMessage);
    }

    [Fact]
    public async Task AnsweredSurveysAreSignedWithTheirHeaderAccountAndHours()
    {
        var answers = AllAnswers(Question("Access", true, "\"Yes\""));
        // With its only mandatory question answered, the survey enables signing once loaded.
        await FormsHost.Until(() => answers.IsSignButtonEnabled);

        answers.SignCommand.Execute(null);

        Assert.Contains("NavigateTo<ISignCardViewModel>", _navigated.Calls);
        var sign = Assert.IsType<SignCardParameter>(_navigatedTo.Single());
        // The header, account, hours flag, project and request number of the AllQAParameter are
        // carried over unchanged into the SignCardParameter.
        Assert.Equal(("3", "Harbour", true, "PRJ-3", 4003), (sign.SurveyHeaderID, sign.AccountName, sign.SurveyTypeEnterHours, sign.ProjectNumber, sign.RequestNumber));
    }

    private SurveyHourEntryViewModel Hours(params HourEntryListItem[] entries)
    {
        // Only GetSurveyHourEntries is answered, so any other repository call would throw.
        var repository = Answering.Create<IHourEntryRepository>(out var answers);
        answers.Answers["GetSurveyHourEntries"] = (_, args) => Task.FromResult(entries.ToList());
        var hours = new SurveyHourEntryViewModel(_navigation, null, repository, new TestApplicationInfo(502.2))
        {
            Parameter = new HourEntryViewParameter { ProjectNumber = "PRJ-3", AccountName = "Harbour", RequestNumber = 4003 }
        };
        hours.Attach(null);
        return hours;
    }

    [Fact]
    public async Task TheSurveysHoursOfTheseDaysAreListed()
    {
        // An entry from two days ago is listed as a SurveyHourEntryCellModel and opens no screen.
        var hours = Hours(new HourEntryListItem { RequestID = Guid.NewGuid(), StartDate = DateTime.Now.AddDays(-2), EndDate = DateTime.Now.AddDays(-2).AddHours(1), Duration = 1 });
        await FormsHost.Until(() => hours.SurveyHourEntryList.Count == 1);

        Assert.IsType<SurveyHourEntryCellModel>(hours.SurveyHourEntryList.Single());
        Assert.Empty(_navigatedTo);
    }

    [Fact]
    public async Task TodaysHourEntryOfTheSurveyOpensAtOnce()
    {
        // An entry that starts now is opened at once in the mini card, and that card gets its
        // RequestID.
        var today = new HourEntryListItem { RequestID = Guid.NewGuid(), StartDate = DateTime.Now, EndDate = DateTime.Now, Duration = 1 };
        var hours = Hours(today);
        await FormsHost.Until(() => _navigatedTo.Count == 1);

        Assert.Contains("NavigateTo<IHourEntryMiniCardViewModel>", _navigated.Calls);
        Assert.Equal(today.RequestID, Assert.IsType<HourEntryMiniCardParameter>(_navigatedTo.Single()).RequestId);
        // The entry opened at once is not added to the list.
        Assert.Empty(hours.SurveyHourEntryList);
    }
}
