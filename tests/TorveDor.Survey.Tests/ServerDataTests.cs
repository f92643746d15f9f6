/*
 * Checks survey repositories and view models against the replies that ServerStandIn.As gives
 * through a FakeRestClient. The tests cover the question list, the choice captions, a saved check
 * answer, the survey search, the header screen and the sign card. Each test builds a new
 * SurveyRepository over a SynergyDataSource and FakeConnection, starts a view model with Attach,
 * and polls with FormsHost.Until because loading runs asynchronously. Navigation is an Answering
 * proxy whose NavigateTo and ShowFlyout answers record their first argument, so tests assert on
 * the parameter handed to the next screen. Most tests end by asserting that the FormsHost recorded
 * no alert.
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
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using Xunit;

namespace TorveDor.Survey.Tests;

/// <summary>
/// The survey screens on what the server stand-in serves to the engineer of the surveys.
/// </summary>
[Collection("IoC")]
public class ServerDataTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this host has already replaced
    /// IoC.Container when the constructor registers _info; the registration lands in the new
    /// container.
    /// </summary>
    private readonly FormsHost _host = new FormsHost();
    private readonly FakeRestClient _client = new FakeRestClient { Reply = ServerStandIn.As("pjansen", "harbour3") };
    /// <summary>
    /// One TestApplicationInfo instance is both registered in the container and passed to every
    /// repository, so all of them see the same object.
    /// </summary>
    private readonly TestApplicationInfo _info = new TestApplicationInfo(502.2);
    private readonly INavigationService _navigation;
    /// <summary>
    /// Holds, in call order, the first argument of each recorded navigation, which is the parameter
    /// object handed to the next screen.
    /// </summary>
    private readonly List<object> _navigatedTo = new List<object>();

    public ServerDataTests()
    {
        IoC.Container.RegisterInstance<IApplicationInfo>(_info);
        // Methods without an entry in Answers throw NotSupportedException, so a test fails if any
        // navigation other than NavigateTo or ShowFlyout is called.
        _navigation = Answering.Create<INavigationService>(out var navigated);
        navigated.Answers["NavigateTo"] = (_, args) => { _navigatedTo.Add(args[0]); return Task.CompletedTask; };
        navigated.Answers["ShowFlyout"] = (_, args) => { _navigatedTo.Add(args[0]); return Task.CompletedTask; };
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Each call builds a new data source chain over the shared _client, so all requests of a test
    /// go to one Reply and are logged in one Sent list.
    /// </summary>
    private SurveyRepository Repository() =>
        new SurveyRepository(new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), null, _info, null);

    [Fact]
    public async Task ASurveyStartsAtItsSingleChoiceQuestionAndTheChoiceCellsShowTheActiveOptions()
    {
        var repository = Repository();
        var questions = new SurveyQAViewModel(_navigation, repository, new SurveySettingsDataSource(new MemorySettings()))
        {
            Parameter = new QAViewParameter { SurveyHeaderID = "1" }
        };
        // Attach starts the load. SurveyQAList fills asynchronously, so the test polls until it
        // holds exactly one row, for about two seconds at most.
        questions.Attach(null);
        await FormsHost.Until(() => questions.SurveyQAList.Count == 1);

        // The single row must be a single-choice cell, and its options, in order, are the four
        // active captions.
        var choice = Assert.IsType<SingleChoiceQuestionCellModel>(questions.SurveyQAList.Single());
        Assert.Equal(new[] { "Poor", "Fair", "Good", "Excellent" }, choice.AnswerOptions.Select(o => o.Caption));
        // The multiple-choice question is not in SurveyQAList, so its cell model is built directly
        // from the repository's question, which is passed as both model arguments.
        var products = (await repository.GetSurveyQA("1")).Single(q => q.AnswerType == AnswerType.MultipleChoice);
        Assert.Equal(new[] { "Pumps", "Seals", "Inverters" }, new MultipleChoiceQuestionCellModel(products, repository, _navigation, products).AnswerOptions.Select(o => o.Caption));
        Assert.Empty(_host.Alerts);
    }

    [Fact]
    public async Task AChoiceSavedComesBackCheckedWithItsCaption()
    {
        var repository = Repository();
        var badge = (await repository.GetSurveyQA("3")).Single(q => q.AnswerType == AnswerType.CheckBox);
        var cell = new CheckQuestionCellModel(badge, repository, _navigation, badge);
        // Executing the Yes option's command sets it as the chosen answer before SaveQuestion
        // stores it.
        cell.AnswerOptions.Single(o => o.Caption == "Yes").CheckAnswerTappedCommand.Execute(null);

        await cell.SaveQuestion();

        // Rereads the whole survey through GetSurveyAllQA and finds the same question by its
        // SurveyQuestionGUID, so the check sees what the repository returns after the save.
        var again = (await repository.GetSurveyAllQA("3")).Single(q => q.SurveyQuestionGUID == badge.SurveyQuestionGUID);
        // A cell built from the reread question must have Yes as its only checked option, and the
        // question carries the caption in AnswerTextDescription.
        Assert.Equal("Yes", new CheckQuestionCellModel(again, repository, _navigation, again).AnswerOptions.Single(o => o.IsChecked).Caption);
        Assert.Equal("Yes", again.AnswerTextDescription);
        Assert.Empty(_host.Alerts);
    }

    [Fact]
    public async Task TheListWithCompletedSurveysShowsTheOpenOnesTooAndASurveyWithHoursHandsItsAccountAndHoursOn()
    {
        var repository = Repository();
        var filters = new CyveTix.App.Controls.ViewModels.FilterData();
        // IncludeCompleted with SelectedOption 0 is the filter under which all three surveys, the
        // open ones included, must come back.
        filters.Filters.Add(new CyveTix.App.Controls.ViewModels.Filter { Identifier = "IncludeCompleted", SelectedOption = 0 });
        var surveys = await repository.SearchSurveys(1003, filters, null);
        // Ordering the IDs makes the comparison independent of the order in which the rows arrive.
        Assert.Equal(new[] { "1", "2", "3" }, surveys.Select(s => s.SurveyHeaderId).OrderBy(id => id));
        var survey = surveys.Single(s => s.SurveyHeaderId == "3");
        Assert.Equal("2517 AB", survey.AccountZipCode);
        var header = new SurveyHeaderViewModel(repository, _navigation, _info, new SurveySettingsDataSource(new MemorySettings()))
        {
            Parameter = new SurveyHeaderParameter(survey.RequestId, survey)
        };
        header.Attach(null);
        // NumberOfQuestions stays null until the header has loaded, so it serves as the signal
        // that loading is done.
        await FormsHost.Until(() => header.NumberOfQuestions != null);

        header.AllQACommand.Execute(null);

        // Single also proves that AllQACommand made exactly one navigation, carrying an
        // AllQAParameter.
        var all = Assert.IsType<AllQAParameter>(_navigatedTo.Single());
        // The header ID, the hours flag and the account ID of survey 3 are compared as one tuple.
        Assert.Equal(("3", true, Guid.Parse("00000000-0000-0000-0001-000000000002")), (all.HeaderID, all.SurveyTypeEnterHours, all.AccountID));
        Assert.Equal("/3", header.NumberOfQuestions);
    }

    [Fact]
    public async Task TheSignCardOfASurveyOffersTheContactsOfItsAccount()
    {
        // SignRepository runs over SurveyDataSource with no binary source, because this card only
        // looks up contacts and signs nothing.
        var repository = new SignRepository(new SurveyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), null);
        var card = new SignCardViewModel(_navigation, repository)
        {
            Parameter = new SignCardParameter { SurveyHeaderID = "3", AccountName = "Dune Logistics", EmailAddresses = new List<string>() }
        };
        card.Attach(null);
        // The first request in Sent shows that the contact lookup has started. The extra 100 ms
        // gives the reply time to reach the card before the browse command runs.
        await FormsHost.Until(() => _client.Sent.Count > 0);
        await Task.Delay(100);

        // BrowseEmailCommand navigates with an EmailBrowserParameter. Exactly one contact must
        // arrive, with both its address and its name filled.
        card.BrowseEmailCommand.Execute(null);

        var addresses = Assert.IsType<EmailBrowserParameter>(_navigatedTo.Single()).EmailAddresses;
        Assert.Equal(("carla@dune.example", "Carla Hoek"), (addresses.Single().Email, addresses.Single().Name));
        Assert.Empty(_host.Alerts);
    }

    [Fact]
    public async Task ACheckQuestionLeftOpenIsNotSavedAsAnswered()
    {
        var repository = Repository();
        var badge = (await repository.GetSurveyQA("3")).Single(q => q.AnswerType == AnswerType.CheckBox);
        // Clearing AnswerChoice leaves the check question without a choice, so SaveQuestion must
        // leave IsAnswered false.
        badge.AnswerChoice = null;

        await new CheckQuestionCellModel(badge, repository, _navigation, badge).SaveQuestion();

        Assert.False(badge.IsAnswered);
    }
}
