/*
 * Checks the survey header screen and the survey group screen. In the first test the request has
 * no survey header yet. The reply function tells the POST, the request lookup and the question
 * query apart, and the test checks the posted header, the question counts and the
 * GroupViewParameter passed on. The second test gives SurveyGroupViewModel prefilled questions and
 * two group rows, then checks the answered share of each group and the order in which groups open
 * through GetNextGroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using DryIoc;
using Newtonsoft.Json.Linq;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using Xunit;

namespace TorveDor.Survey.Tests;

[Collection("IoC")]
public class SurveyHeaderAndGroupsTests : IDisposable
{
    private readonly FormsHost _host = new FormsHost();
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly TestApplicationInfo _info = new TestApplicationInfo(502.2);
    private readonly INavigationService _navigation;
    private readonly Answering _navigated;
    private readonly List<object> _navigatedTo = new List<object>();

    public SurveyHeaderAndGroupsTests()
    {
        IoC.Container.RegisterInstance<IApplicationInfo>(_info);
        _navigation = Answering.Create<INavigationService>(out _navigated);
        _navigated.Answers["NavigateTo"] = (_, args) => { _navigatedTo.Add(args[0]); return Task.CompletedTask; };
    }

    public void Dispose() => _host.Dispose();

    private SurveyRepository Repository() =>
        new SurveyRepository(new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), null, _info, null);

    /// <summary>
    /// Builds a question row for header 9 with a group code. The answer is inserted raw, so callers
    /// pass a quoted string or null.
    /// </summary>
    private static string Question(string group, string answer, bool inactive = false) =>
        $"{{\"SurveyHeaderID\":9,\"SurveyGroupCode\":\"{group}\",\"Question\":\"Q\",\"AnswerType\":1,\"AnswerText\":{answer},\"QuestionInActive\":{inactive.ToString().ToLower()}}}";

    [Fact]
    public async Task OpeningASurveyWithoutAHeaderStartsOneForTheUserAndItsQuestionsAreAnsweredPerGroup()
    {
        var requestId = Guid.NewGuid();
        // A POST gets the created header with ID 9. A URI naming CSSSSurveyRequests gets the
        // request with a null SurveyHeaderID. Anything else gets three questions, the last of them
        // inactive.
        _client.Reply = request =>
            request.Method == "POST" ? "{\"d\":{\"ID\":9,\"CSSSSurvey\":\"SAFE\",\"CSSSRequest\":\"" + requestId + "\",\"CSSSStartDate\":\"2026-12-10T00:00:00\"}}"
            : request.Uri.ToString().Contains("CSSSSurveyRequests") ? "{\"d\":{\"results\":[{\"RequestID\":\"" + requestId + "\",\"SurveyCode\":\"SAFE\",\"SurveyHeaderID\":null,\"SurveyStartDate\":\"2026-12-10\",\"RequestNumber\":4003}]}}"
            : "{\"d\":{\"results\":[" + Question("S1", "\"Yes\"") + "," + Question("S2", "null") + "," + Question("S2", "null", inactive: true) + "]}}";
        var header = new SurveyHeaderViewModel(Repository(), _navigation, _info, new SurveySettingsDataSource(new MemorySettings()))
        {
            // An empty SurveyListItem leaves the header to find the request and its survey from
            // the server.
            Parameter = new SurveyHeaderParameter(requestId, new SurveyListItem())
        };
        header.Attach(null);
        await FormsHost.Until(() => header.NumberOfQuestions != null);

        // Single proves that exactly one header was posted. Its body carries the request ID, the
        // survey code and the start date taken from the request row.
        var started = JObject.Parse(_client.Sent.Single(r => r.Method == "POST").Body);
        Assert.Equal((requestId.ToString(), "SAFE", 1003, new DateTime(2026, 12, 10)), ((string)started["CSSSRequest"], (string)started["CSSSSurvey"], (int)started["CSSSConductedBy"], (DateTime)started["CSSSStartDate"]));
        // The last request filters on the new header ID 9, so the questions are loaded after the
        // header exists.
        Assert.Contains("SurveyHeaderID eq 9", Uri.UnescapeDataString(_client.Sent.Last().Uri.ToString()));
        // The inactive row is not counted: two questions remain and one of them, S1's Yes, is
        // answered, giving "/2" and "1".
        Assert.Equal(("/2", "1"), (header.NumberOfQuestions, header.NumberAnswered));

        header.SurveyCommand.Execute(null);

        Assert.Contains("NavigateTo<ISurveyGroupViewModel>", _navigated.Calls);
        var groups = Assert.IsType<GroupViewParameter>(_navigatedTo.Single());
        // PrefilledList holds the two active questions.
        Assert.Equal(("SAFE", "9", 2), (groups.SurveyCode, groups.SurveyHeaderID, groups.PrefilledList.Count));
    }

    [Fact]
    public async Task TheGroupsShowHowManyOfTheirQuestionsAreAnsweredAndOpenOneAfterTheOther()
    {
        _client.Reply = _ => "{\"d\":{\"results\":[{\"groupCode\":\"S1\",\"groupDescription\":\"Site access\"},{\"groupCode\":\"S2\",\"groupDescription\":\"Equipment\"}]}}";
        // S1 has one answered question; S2 has one answered and one open.
        var questions = new List<SurveyQuestion>
        {
            new SurveyQuestion { SurveyGroupCode = "S1", AnswerText = "Yes" },
            new SurveyQuestion { SurveyGroupCode = "S2", AnswerText = "No" },
            new SurveyQuestion { SurveyGroupCode = "S2" }
        };
        var groups = new SurveyGroupViewModel(_navigation, Repository())
        {
            Parameter = new GroupViewParameter { SurveyCode = "SAFE", SurveyHeaderID = "9", PrefilledList = questions }
        };
        groups.Attach(null);
        await FormsHost.Until(() => groups.SurveyGroupList.Count == 2);

        Assert.Contains("surveyCode eq 'SAFE'", Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString()));
        // Percentage is answered divided by total, times 100: S1 gives 1 of 1, so 100, and S2
        // gives 1 of 2, so 50.
        Assert.Equal(new[] { (1, 1d, 100d), (2, 1d, 50d) }, groups.SurveyGroupList.Select(g => (g.NumberOfQuestions, g.QuestionsAnswered, g.Percentage)));

        groups.TapCommand.Execute(groups.SurveyGroupList[0]);
        var first = Assert.IsType<QAViewParameter>(_navigatedTo.Single());
        // CurrentGroup counts from 1 out of TotalGroups, so the first of two groups is 1 of 2.
        Assert.Equal(("S1", 1, 2, "9"), (first.SurveyGroupItem.Group.GroupCode, first.SurveyGroupItem.CurrentGroup, first.SurveyGroupItem.TotalGroups, first.SurveyHeaderID));
        // Parent is the group view model, which steps from a group to the one after it.
        var next = first.Parent.GetNextGroup(first.SurveyGroupItem.Group);
        Assert.Equal(("S2", 2), (next.Group.GroupCode, next.CurrentGroup));
        // After the last group GetNextGroup returns null.
        Assert.Null(first.Parent.GetNextGroup(next.Group));
    }
}
