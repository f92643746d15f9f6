/*
 * Checks the requests SurveyRepository builds and how it turns server rows into models, using a
 * SynergyDataSource whose connection sends every call to _client. Each test sets Reply to canned
 * rows, makes one repository call and then reads the recorded URI, unescaped, or the request body.
 * The server version given to Repository changes which fields are requested and how the list is
 * sorted, so the tests compare a lower version with a newer one. TestApplicationInfo, also used by
 * the other test classes, supplies that version and the user's resource ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.Models;
using CyveTix.Tests;
using DryIoc;
using Newtonsoft.Json.Linq;
using TorveDor.Survey.Models;
using TorveDor.Survey.Repositories;
using Xunit;

namespace TorveDor.Survey.Tests;

/// <summary>
/// The application as the survey code reads it: server version and the user's resource.
/// </summary>
internal class TestApplicationInfo : CyveTix.Synergy.Models.ApplicationInfo
{
    /// <summary>
    /// Sets the two values the tests depend on: the server version and resource ID 1003, the person
    /// the list test expects in its filter.
    /// </summary>
    public TestApplicationInfo(double serverVersion)
    {
        ServerInfo = new ServerInfo { ServerVersion = serverVersion };
        UserInfo = new UserInfo { ResourceId = 1003 };
    }

    public override double MinimumVersion => 0;
    public override Dictionary<string, Dictionary<string, Type>> SynergySettingsToRetrieve => new Dictionary<string, Dictionary<string, Type>>();
    public override string AppIdentifier => "TorveDor.Survey.Tests";
    public override string AppDisplayName => "Test";
    public override string AndroidAnalyticsProperty => null;
    public override string iOSAnalyticsProperty => null;
    public override string UWPAnalyticsProperty => null;
    public override string ApplicationGlyph => null;
    public override List<IMenuItem> Menu { get; protected set; } = new List<IMenuItem>();
}

[Collection("IoC")]
public class SurveyRepositoryTests
{
    /// <summary>
    /// Gives the Dutch culture, whose decimal separator is a comma, so the save test can show that
    /// amounts still go out with a point.
    /// </summary>
    private class DutchLocale : ILocale
    {
        public CultureInfo GetLocale() => CultureInfo.GetCultureInfo("nl-NL");
    }

    private readonly FakeRestClient _client = new FakeRestClient();
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own data source and an
    /// empty Sent list.
    /// </summary>
    private readonly SynergyDataSource _dataSource;

    public SurveyRepositoryTests()
    {
        _dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null);
    }

    private SurveyRepository Repository(double serverVersion) => new SurveyRepository(_dataSource, null, new TestApplicationInfo(serverVersion), null);

    /// <summary>
    /// Wraps rows in the d.results envelope the data source reads as a result list.
    /// </summary>
    private static string Rows(params string[] rows) => "{\"d\":{\"results\":[" + string.Join(",", rows) + "]}}";

    /// <summary>
    /// Filters(1, 2, false) gives IncludeCompleted option 1, sort column 2, ascending, which the
    /// first test expects to leave completed surveys out.
    /// </summary>
    private static FilterData Filters(int includeCompleted, int sortColumn, bool descending)
    {
        var data = new FilterData();
        data.Filters.Add(new Filter { Identifier = "IncludeCompleted", SelectedOption = includeCompleted });
        data.Sorting.SelectedColumn = sortColumn;
        data.Sorting.IsDescending = descending;
        return data;
    }

    /// <summary>
    /// Started has a time in its start date, a request number and free fields; Earlier is not
    /// started and has an earlier, date-only start; NoStart has neither a header ID nor a start
    /// date.
    /// </summary>
    private const string Started = "{\"SurveyHeaderID\":\"1\",\"SurveyDescription\":\"Visit\",\"RequestDescription\":\"Bright Marine\",\"RequestID\":\"00000000-0000-0000-0030-000000000001\",\"RequestNumber\":4001,\"SurveyStartdate\":\"02-12-2026 10:00:00\",\"SurveyStarted\":true,\"SurveyFreeField1\":\"Gold\",\"SurveyFreeField2\":\"West\",\"UseSurveyFreeField1\":\"Contract\"}";
    private const string Earlier = "{\"SurveyHeaderID\":\"2\",\"SurveyDescription\":\"Visit\",\"RequestDescription\":\"Tulip Foods\",\"RequestID\":\"00000000-0000-0000-0030-000000000002\",\"SurveyStartdate\":\"01-12-2026\",\"SurveyStarted\":false}";
    private const string NoStart = "{\"SurveyHeaderID\":null,\"SurveyDescription\":\"Safety\",\"RequestDescription\":\"Harbour\",\"RequestID\":\"00000000-0000-0000-0030-000000000003\",\"SurveyStartdate\":null}";

    [Fact]
    public async Task TheSurveyListAsksTheUsersOpenSurveysWithTheFreeFieldsAndListsStartedOnesByDateBeforeThoseWithoutAStart()
    {
        // Rows arrive out of order, so the order of the result comes from the repository's own
        // sorting.
        _client.Reply = _ => Rows(NoStart, Started, Earlier);

        var items = await Repository(268).SearchSurveys(1003, Filters(1, 2, false), new List<int> { 1, 2 });

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString());
        Assert.Contains("/services/calvetro.entity.rest.svc/CSSSSurveyRequests", query);
        Assert.Contains("IsCompleted eq false", query);
        Assert.Contains("PersonID eq 1003", query);
        Assert.Contains("SurveyFreeField1,SurveyFreeField2", query);
        // On this server version the free fields are requested by their own names, and no
        // UseSurveyFreeField column is requested.
        Assert.DoesNotContain("UseSurveyFreeField", query);

        // Sorted ascending by start date, Earlier precedes Started, and the row without a start
        // date comes last.
        Assert.Equal(new[] { "Tulip Foods", "Bright Marine", "Harbour" }, items.Select(i => i.Name));
        var started = items[1];
        // StartDate keeps only the date part of the server text, and the header ID string becomes
        // the int Id.
        Assert.Equal((1, "02-12-2026", 4001), (started.Id, started.StartDate, started.RequestNumber));
        Assert.Equal(new[] { "Gold", "West" }, started.FreeFields);
        // A null SurveyHeaderID gives Id 0.
        Assert.Equal(0, items[2].Id);
    }

    [Fact]
    public async Task NewerServersNameTheFreeFieldsThemselvesAndTheStartedSortingPutsStartedSurveysFirst()
    {
        _client.Reply = _ => Rows(Started, Earlier);

        // Option 0 drops the IsCompleted condition altogether, and null is accepted as the last
        // argument.
        var items = await Repository(502.2).SearchSurveys(1003, Filters(0, (int)SortingOptions.StartDate, true), null);

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString());
        Assert.DoesNotContain("IsCompleted", query);
        Assert.Contains("UseSurveyFreeField1", query);
        Assert.Equal(new[] { "Bright Marine", "Tulip Foods" }, items.Select(i => i.Name));
        // The value of UseSurveyFreeField1 becomes the item's only free field.
        Assert.Equal(new[] { "Contract" }, items[0].FreeFields);
    }

    [Fact]
    public async Task AnAnswerIsSentAsEscapedJsonWithAPointDecimalAndOnlyAnExistingResponseKeepsItsId()
    {
        // A fresh container keeps this test's locale registration apart from anything earlier
        // tests put in the shared one.
        IoC.Container = new Container();
        IoC.Container.RegisterInstance<ILocale>(new DutchLocale());
        var responseId = Guid.NewGuid();
        _client.Reply = _ => Rows("{\"ID\":\"" + responseId + "\"}");
        var question = new SurveyQuestion
        {
            SurveyHeaderID = "1",
            SurveyQuestionGUID = Guid.NewGuid(),
            AnswerText = "He said \"fine\"\nthanks",
            AnswerAmount = 12.5f
        };

        var before = CultureInfo.CurrentCulture;
        // The culture is restored in finally, so a failing save does not leave it Dutch for later
        // tests.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("nl-NL");
        SurveyResponse response;
        try
        {
            response = await Repository(268).SaveSurveyResponse(question);
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }

        var sent = _client.Sent.Single();
        Assert.Contains("/services/calvetro.action.rest.svc/CSSSResponseAction_Process", sent.Uri.ToString());
        var input = (JObject)JObject.Parse(sent.Body)["InputMessage"];
        // A question without a SurveyResponseID sends no ID field at all.
        Assert.Null(input["ID"]);
        Assert.Equal("1", (string)input["SurveyHeaderID"]);
        Assert.Equal(question.AnswerText, (string)input["AnswerText"]);
        // Reading 12.5 back as a number works only if the body used a point despite the Dutch
        // culture.
        Assert.Equal(12.5, (double)input["AnswerAmount"]);
        Assert.Equal(responseId, response.SurveyResponseID);

        // Second save: with the ID set and the amount cleared, the body carries the existing ID;
        // Sent keeps both requests, hence index 1.
        question.SurveyResponseID = responseId;
        question.AnswerAmount = null;
        await Repository(268).SaveSurveyResponse(question);
        Assert.Equal(responseId.ToString(), (string)JObject.Parse(_client.Sent[1].Body)["InputMessage"]["ID"]);
    }

    [Fact]
    public async Task AGroupsQuestionsAreAskedByHeaderAndGroupAndKeepTheirAnswers()
    {
        // AnswerType 3 is read as AnswerType.Amount, and the numeric header ID is read into a
        // string.
        _client.Reply = _ => Rows("{\"SurveyHeaderID\":1,\"SurveyGroupCode\":\"G1\",\"Question\":\"Engineer?\",\"AnswerType\":3,\"AnswerAmount\":4,\"SurveyGroupNr\":1,\"SurveyResponseID\":null,\"QuestionInActive\":false}");

        var questions = await Repository(268).GetSurveyQA("1", "G1");

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString());
        Assert.Contains("CSSSSurveyQuestionList", query);
        // The header ID goes into the filter unquoted and the group code quoted.
        Assert.Contains("SurveyHeaderID eq 1 and SurveyGroupCode eq 'G1'", query);
        var question = Assert.Single(questions);
        Assert.Equal(("1", AnswerType.Amount, 4f), (question.SurveyHeaderID, question.AnswerType, question.AnswerAmount));
        // An amount of 4 counts as answered even though SurveyResponseID is null.
        Assert.True(question.IsAnswered);
    }

    [Fact]
    public async Task AQuestionsAttachmentsAreListedByItsAttachmentsIdWithTheirExtensionWithoutTheDot()
    {
        var attachmentsId = Guid.NewGuid();
        // One extension has a leading dot; the other is null while the file name holds two dots.
        _client.Reply = _ => Rows(
            "{\"ID\":\"" + Guid.NewGuid() + "\",\"DocumentID\":\"" + attachmentsId + "\",\"AttachmentFileName\":\"pump.jpg\",\"AttachmentFileExtension\":\".jpg\"}",
            "{\"ID\":\"" + Guid.NewGuid() + "\",\"DocumentID\":\"" + attachmentsId + "\",\"AttachmentFileName\":\"report.v2.pdf\",\"AttachmentFileExtension\":null}");

        var attachments = (await Repository(268).GetAttachmentListAsync(attachmentsId)).ToList();

        var query = Uri.UnescapeDataString(_client.Sent.Single().Uri.ToString());
        Assert.Contains("CSSSSurveyAttachments", query);
        // Only active versions of the attachments under this ID are requested.
        Assert.Contains($"DocumentID eq guid'{attachmentsId}' and ShowActiveVersions eq true", query);
        // ".jpg" loses its dot, and the null extension is filled from the file name:
        // "report.v2.pdf" gives "pdf", not "v2.pdf".
        Assert.Equal(new[] { "jpg", "pdf" }, attachments.Select(a => a.AttachmentFileExtension));
        Assert.All(attachments, a => Assert.Equal(attachmentsId, a.DocumentId));
    }
}
