/*
 * Runs the question-by-question screen and the attachment editor against a fake REST client,
 * checking both what the screen shows and the request bodies it sends. Each test builds a real
 * SurveyRepository over a SynergyDataSource whose connection routes every request through _client,
 * so Reply decides the server's answers and Sent records what went out. Services the view models
 * look up at run time are registered in the shared IoC container. The Forms host is disposed after
 * each test, and its Alerts list must stay empty, showing that no error reached the user.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using DryIoc;
using Newtonsoft.Json.Linq;
using TorveDor.Survey.Controls.Cells.CellModels;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using Xunit;

namespace TorveDor.Survey.Tests;

[Collection("IoC")]
public class SurveyQuestionsTests : IDisposable
{
    /// <summary>
    /// Gives the invariant culture as the user's locale, so formatting that reads ILocale does not
    /// follow the machine's culture.
    /// </summary>
    private class InvariantLocale : ILocale
    {
        public System.Globalization.CultureInfo GetLocale() => System.Globalization.CultureInfo.InvariantCulture;
    }

    private readonly FormsHost _host = new FormsHost();
    private readonly FakeRestClient _client = new FakeRestClient();

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Builds one question row as the server returns it: nr fills the GUID's last character, the
    /// title and the code, so it must be a single digit, and answer is spliced in as a raw JSON
    /// fragment so each row can set its own answer field.
    /// </summary>
    private static string Question(int nr, int answerType, string answer) =>
        $"{{\"SurveyHeaderID\":1,\"SurveyQuestionGUID\":\"00000000-0000-0000-0031-00000000000{nr}\",\"Question\":\"Q{nr}\",\"QuestionCode\":\"Q{nr}\",\"AnswerType\":{answerType},{answer}," +
        "\"AnswerOptions\":\"<Options><Option Value='1' a='' b='' c='' Caption='Poor'/><Option Value='2' a='' b='' c='' Caption='Good'/></Options>\"}";

    [Fact]
    public async Task QuestionByQuestionStartsAtTheFirstUnansweredOneSavesItsAnswerAndMovesOnToTheNextAnswerCell()
    {
        var info = new TestApplicationInfo(502.2);
        IoC.Container.RegisterInstance<IApplicationInfo>(info);
        IoC.Container.RegisterInstance<ILocale>(new InvariantLocale());
        var responseId = Guid.NewGuid();
        // GETs receive three questions: the first already answered with text, the second of type 2
        // with no number, the third of type 5 with no choice. Every other method, here only the
        // save POST, receives a row carrying responseId.
        _client.Reply = request => request.Method == "GET"
            ? "{\"d\":{\"results\":[" + Question(1, 1, "\"AnswerText\":\"Fine\"") + "," + Question(2, 2, "\"AnswerNumber\":null") + "," + Question(3, 5, "\"AnswerChoice\":null") + "]}}"
            : "{\"d\":{\"results\":[{\"ID\":\"" + responseId + "\"}]}}";
        var repository = new SurveyRepository(new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), null, info, null);
        var questions = new SurveyQAViewModel(Answering.Create<INavigationService>(out _), repository, new SurveySettingsDataSource(new MemorySettings()))
        {
            Parameter = new QAViewParameter { SurveyHeaderID = "1" }
        };
        questions.Attach(null);
        // Attach loads asynchronously, so the test polls until one cell is shown; the answered
        // first question is skipped and only the second appears.
        await FormsHost.Until(() => questions.SurveyQAList.Count == 1);

        var number = Assert.IsType<NumberQuestionCellModel>(questions.SurveyQAList.Single());
        // The title counts position among all three questions, so the skipped one still counts: 2
        // of 3.
        Assert.Equal("Question 2/3", questions.Titlebar.Title);
        number.Text = "5";
        questions.SaveCommand.Execute(null);
        // Saving posts the answer and then replaces the list with the next unanswered question,
        // the choice cell.
        await FormsHost.Until(() => questions.SurveyQAList.FirstOrDefault() is SingleChoiceQuestionCellModel);

        // Only the save is a POST; its body wraps the fields in InputMessage, and the "5" typed as
        // text arrives as the number 5.
        var saved = JObject.Parse(_client.Sent.Single(r => r.Method == "POST").Body)["InputMessage"];
        Assert.Equal(("1", "00000000-0000-0000-0031-000000000002", 5), ((string)saved["SurveyHeaderID"], (string)saved["SurveyQuestion"], (int)saved["AnswerNumber"]));
        // The ID from the POST reply is written onto the question the cell wraps.
        Assert.Equal(responseId, number._surveyQAItem.SurveyResponseID);
        var choice = (SingleChoiceQuestionCellModel)questions.SurveyQAList.Single();
        // Captions come from the AnswerOptions markup, in its order.
        Assert.Equal(new[] { "Poor", "Good" }, choice.AnswerOptions.Select(o => o.Caption));
        Assert.Empty(_host.Alerts);
    }

    [Fact]
    public async Task TheFirstFileAddedToAnAnswerGivesTheQuestionItsAttachmentsIdAndIsLinkedUnderIt()
    {
        var info = new TestApplicationInfo(502.2);
        // Answering.Create returns a proxy of the interface plus a handle whose Answers map member
        // names, event add and remove accessors included, to handlers that get the call's
        // arguments as their second parameter.
        var media = Answering.Create<IMediaHandler>(out var picker);
        EventHandler<System.IO.Stream> picked = null;
        picker.Answers["Initialize"] = (_, _) => Task.CompletedTask;
        // Subscribing to ImageFinished hands over the editor's handler, so PickFromLibrary can
        // raise it at once with a three-byte stream, as if a user had picked an image.
        picker.Answers["add_ImageFinished"] = (_, args) => picked = (EventHandler<System.IO.Stream>)args[0];
        picker.Answers["remove_ImageFinished"] = (_, _) => null;
        picker.Answers["add_ImageCancelled"] = (_, _) => null;
        picker.Answers["remove_ImageCancelled"] = (_, _) => null;
        picker.Answers["CleanUp"] = (_, _) => null;
        picker.Answers["PickFromLibrary"] = (_, _) => { picked(media, new System.IO.MemoryStream(new byte[] { 1, 2, 3 })); return null; };
        IoC.Container.RegisterInstance(media);
        var binary = Answering.Create<IBinaryDataSource>(out var uploads);
        Guid messageId = Guid.Empty;
        // Keeps the message ID the bytes are uploaded under, to compare with the link request
        // later.
        uploads.Answers["UploadBinaryData"] = (_, args) => { messageId = (Guid)args[0]; return Task.FromResult(true); };
        // Requests to CSSSSurveyResponses get a single object with a new ID; all others get a
        // result list with one jpg attachment.
        _client.Reply = request => request.Uri.ToString().Contains("CSSSSurveyResponses")
            ? "{\"d\":{\"ID\":\"" + Guid.NewGuid() + "\"}}"
            : "{\"d\":{\"results\":[{\"ID\":\"" + Guid.NewGuid() + "\",\"AttachmentFileName\":\"Attachment\",\"AttachmentFileExtension\":\"jpg\"}]}}";
        var repository = new SurveyRepository(new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), binary, info, null);
        // Attachments are allowed but there is no AnswerAttachmentsID yet, so adding the first
        // file has to create one.
        var question = new TorveDor.Survey.Models.SurveyQuestion { SurveyHeaderID = "1", SurveyQuestionGUID = Guid.NewGuid(), AnswerAddAttachment = true };
        var editor = new TorveDor.Survey.Controls.ViewModels.AttachmentEditorViewModel(info, repository, question) { UploadFileNamePrefix = "Pump" };
        editor.Attach(null);

        // The add command runs the pick, upload and link chain; the test waits until the editor
        // lists the new item.
        editor.AddButton.Command.Execute(null);
        await FormsHost.Until(() => editor.Items.Count == 1);

        Assert.NotNull(question.AnswerAttachmentsID);
        // The first request saves the response with a CSSSAttachmentsID equal to the ID the
        // question now holds.
        var saved = JObject.Parse(_client.Sent[0].Body);
        Assert.Equal(question.AnswerAttachmentsID.ToString(), (string)saved["CSSSAttachmentsID"]);
        // The second request links the upload: DocumentID is the attachments ID and MessageID the
        // ID the bytes were uploaded under.
        var linked = JObject.Parse(_client.Sent[1].Body)["InputMessage"];
        Assert.Contains("CSSSAttachmentUpdateAction_Process", _client.Sent[1].Uri.ToString());
        Assert.Equal((question.AnswerAttachmentsID.ToString(), messageId.ToString(), "jpg"), ((string)linked["DocumentID"], (string)linked["MessageID"], (string)linked["AttachmentFileExtension"]));
        // Only the prefix and its following space are fixed, so only the start of the name is
        // checked.
        Assert.StartsWith("Pump ", (string)linked["AttachmentFileName"]);
        Assert.Empty(_host.Alerts);
    }
}
