/*
 * Checks the request attachment editor and the signature bar against Answering proxies, imported
 * from RequestWorkflowTests, whose Answers map method names to functions of the call's arguments
 * and whose Calls record each method called. The constructor starts Forms and registers the
 * translation engine in a fresh IoC container. It fills the theme and attachment-colour keys the
 * cells look up, shows a platform-enabled page, and collects every alert message into Alerts.
 * Dispose removes that subscription, so a later test's alerts don't land in this instance's list.
 * The tests contrast a new request, whose upload stays local, with a saved one, which is linked at
 * once, and show that a failed signature upload ends as an alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Models;
using CyveTix.App.ViewModels;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using TorveDor.Request.Controls.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xunit;
using static TorveDor.Request.Tests.RequestWorkflowTests;

namespace TorveDor.Request.Tests;

[Collection("IoC")]
public class AttachmentEditorTests : IDisposable
{
    public AttachmentEditorTests()
    {
        Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        var container = new Container();
        new DependencyRegistrator(container, new NavigationService()).Register<ITranslationEngine, TranslationEngine>(Reuse.Singleton);
        IoC.Container = container;
        Xamarin.Forms.Application.Current = new Xamarin.Forms.Application();
        Xamarin.Forms.Application.Current.Resources["TitlebarHeight"] = 56;
        Xamarin.Forms.Application.Current.Resources["SingleCellHeight"] = 48;
        // the add button takes its colours and border from the theme
        Xamarin.Forms.Application.Current.Resources["PageBackground"] = Xamarin.Forms.Color.White;
        Xamarin.Forms.Application.Current.Resources["RoundButtonColor"] = Xamarin.Forms.Color.Blue;
        Xamarin.Forms.Application.Current.Resources["ButtonsHaveExtraBorders"] = false;
        // and an attachment cell its colour from the file type
        foreach (var type in new[] { "Code", "Acrobat", "Picture", "Word", "Excel", "PowerPoint", "Zip", "Text", "Default" })
        {
            Xamarin.Forms.Application.Current.Resources["Attachment" + type] = Xamarin.Forms.Color.Gray;
        }
        var page = new Xamarin.Forms.ContentPage { IsPlatformEnabled = true };
        Xamarin.Forms.Application.Current.MainPage = page;
        // SetResult(false) answers each alert, so code awaiting the dialog continues instead of
        // hanging.
        Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Page, Xamarin.Forms.Internals.AlertArguments>(this, Xamarin.Forms.Page.AlertSignalName, (_, args) => { Alerts.Add(args.Message); args.SetResult(false); });
    }

    private List<string> Alerts { get; } = new List<string>();

    public void Dispose()
    {
        Xamarin.Forms.MessagingCenter.Unsubscribe<Xamarin.Forms.Page, Xamarin.Forms.Internals.AlertArguments>(this, Xamarin.Forms.Page.AlertSignalName);
    }

    /// <summary>
    /// Every UploadAttachment call answers with the given message id, so tests can match the
    /// resulting cell's Id.
    /// </summary>
    private static IRequestRepository Uploads(Guid messageId, out Answering answers)
    {
        var requests = Answering.Create<IRequestRepository>(out answers);
        answers.Answers["UploadAttachment"] = _ => Task.FromResult<Guid?>(messageId);
        return requests;
    }

    /// <summary>
    /// The editor splits "ticket.pdf" into the name "ticket" and the extension "pdf".
    /// </summary>
    private static AttachmentData Ticket() => new AttachmentData { FileName = "ticket.pdf", Attachment = new byte[] { 1, 2 } };

    [Fact]
    public async Task AFileAddedToANewRequestWaitsUntilTheRequestIsSavedAndLeavesWithoutTheServer()
    {
        var messageId = Guid.NewGuid();
        var requests = Uploads(messageId, out var answers);
        var request = new Models.Request { RequestId = Guid.NewGuid(), IsNew = true };
        var editor = new AttachmentEditorViewModel(null, requests, null, request, true);
        var changes = 0;
        // Counts AttachmentsListChanged events, and exactly one is expected per added file.
        editor.AttachmentsListChanged += (_, _) => changes++;
        editor.Attach(null);

        await editor.PreFillAttachment(Ticket());

        // Any alert text becomes the failure message, so an unexpected error shows why the test
        // failed.
        Assert.True(Alerts.Count == 0, string.Join("\n", Alerts));
        var cell = editor.NewlyUploadedAttachments.Single();
        Assert.Equal(messageId, cell.Id);
        Assert.Equal(("ticket", "pdf"), (cell.AttachmentFileName, cell.AttachmentFileExtension));
        Assert.Same(cell, editor.Items.Single());
        // For a new request the count is raised locally, from 0 to 1, without a
        // SaveAttachmentToRequest call.
        Assert.Equal(1, request.AttachmentCount);
        Assert.Equal(1, changes);
        Assert.False(editor.UploadVisible);
        Assert.DoesNotContain("SaveAttachmentToRequest", answers.Calls);

        // Deleting an unsaved upload removes it only from the editor's lists and the count, with
        // no DeleteAttachment call, and an empty list sets NoDataFound.
        editor.DeleteAttachment(cell);

        Assert.Empty(editor.Items);
        Assert.Empty(editor.NewlyUploadedAttachments);
        Assert.Equal(0, request.AttachmentCount);
        Assert.DoesNotContain("DeleteAttachment", answers.Calls);
        Assert.True(editor.NoDataFound);
    }

    [Fact]
    public async Task AFileAddedToASavedRequestIsLinkedAtOnce()
    {
        var messageId = Guid.NewGuid();
        var requests = Uploads(messageId, out var answers);
        // AttachmentCount starts at 1 to match the one existing attachment that
        // GetAttachmentListAsync returns.
        var request = new Models.Request { RequestId = Guid.NewGuid(), AttachmentCount = 1 };
        var existing = new AttachmentListItem { Id = Guid.NewGuid(), AttachmentFileName = "quote", AttachmentFileExtension = "docx" };
        answers.Answers["GetAttachmentListAsync"] = _ => Task.FromResult<IEnumerable<AttachmentListItem>>(new[] { existing });
        object[] linked = null;
        // Keeps the arguments of the link call and answers with a list item built from them (id,
        // name, extension), as a server would echo it.
        answers.Answers["SaveAttachmentToRequest"] = args =>
        {
            linked = args;
            return Task.FromResult(new AttachmentListItem { Id = (Guid)args[1], AttachmentFileName = (string)args[2], AttachmentFileExtension = (string)args[3] });
        };
        var editor = new AttachmentEditorViewModel(null, requests, null, request, false);
        editor.Attach(null);

        await editor.PreFillAttachment(Ticket());

        Assert.True(Alerts.Count == 0, string.Join("\n", Alerts));
        // The link call receives the request id, the uploaded message id, the split name and
        // extension, and false.
        Assert.Equal(new object[] { request.RequestId, messageId, "ticket", "pdf", false }, linked);
        // The newly linked file is listed after the existing one, and the count goes from 1 to 2.
        Assert.Equal(new[] { "quote", "ticket" }, editor.Items.Select(c => c.AttachmentFileName));
        Assert.Empty(editor.NewlyUploadedAttachments);
        Assert.Equal(2, request.AttachmentCount);
        Assert.False(editor.NoDataFound);
    }

    [Fact]
    public async Task ASignatureThatCannotBeSavedIsReported()
    {
        var requests = Answering.Create<IRequestRepository>(out var answers);
        answers.Answers["UploadAttachment"] = _ => Task.FromException<Guid?>(new InvalidOperationException("The server could not be reached"));
        var navigation = Answering.Create<INavigationService>(out var shown);
        SignRequestParameter pad = null;
        // The popup answer captures the SignRequestParameter passed as the second argument, so the
        // test can finish the signature itself.
        shown.Answers["ShowFullScreenUnClosablePopup"] = args => { pad = (SignRequestParameter)args[1]; return Task.CompletedTask; };
        var request = new Models.Request { RequestId = Guid.NewGuid() };
        request.RequestProperties.Add(new RequestProperty<string> { Name = "Signature" });
        request.Actions.Add(new Models.Action { Name = "Save" });
        var bar = new SignatureBarViewModel(null, requests, navigation);
        bar.RedrawSignature(request);
        bar.SignatureCommand.Execute(null);

        // Finishing the pad with one stroke and a one-byte image starts the upload, which this
        // test makes fail.
        pad.SignatureSet(null, new SignRequestParameter { Strokes = new[] { new[] { new Xamarin.Forms.Point(1, 1) } }, Image = new MemoryStream(new byte[] { 1 }) });
        // This loop waits at most about 50 × 20 ms for the failure alert to appear.
        for (var i = 0; i < 50 && Alerts.Count == 0; i++)
        {
            await Task.Delay(20);
        }

        // The exception's message is shown exactly once, as the only alert.
        Assert.Equal(new[] { "The server could not be reached" }, Alerts);
    }
}
