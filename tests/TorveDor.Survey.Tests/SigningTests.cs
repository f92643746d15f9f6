/*
 * Supplies test helpers shared by the survey tests and checks how the sign card signs a survey.
 * Answering is a DispatchProxy that answers interface calls from a table keyed by method name and
 * logs every call. FormsHost builds a Xamarin.Forms application with a new DryIoc container, the
 * light theme and the resources the cells look up, and it records alert messages. SigningTests
 * fills a SignCardViewModel, signs through the full-screen signature callback and runs
 * NextCommand. It then checks the upload, the posted sign action, the Signed message and the
 * navigation, or the alert when a step fails. FormsHost swaps the global IoC.Container and
 * Application.Current, so these classes share the IoC collection and xUnit runs them one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Tests;
using DryIoc;
using Newtonsoft.Json.Linq;
using TorveDor.Survey.DataSources;
using TorveDor.Survey.Repositories;
using TorveDor.Survey.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Survey.Tests;

/// <summary>
/// Answers each call of an interface from Answers by method name and records the calls.
/// </summary>
public class Answering : DispatchProxy
{
    /// <summary>
    /// Keys are bare method names, so overloads and generic instantiations of one method share a
    /// single entry. The delegate receives the called MethodInfo and its arguments.
    /// </summary>
    public Dictionary<string, Func<MethodInfo, object[], object>> Answers { get; } = new Dictionary<string, Func<MethodInfo, object[], object>>();
    public List<string> Calls { get; } = new List<string>();

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        // Generic calls are logged with their first type argument, for example
        // NavigateTo<ISurveyHourEntryViewModel>, which lets tests tell which screen was opened.
        Calls.Add(targetMethod.IsGenericMethod ? $"{targetMethod.Name}<{targetMethod.GetGenericArguments()[0].Name}>" : targetMethod.Name);
        // The call is logged before the lookup, so a method without an answer shows up in Calls
        // and then throws NotSupportedException naming it.
        return Answers.TryGetValue(targetMethod.Name, out var answer) ? answer(targetMethod, args) : throw new NotSupportedException(targetMethod.Name);
    }

    public static T Create<T>(out Answering answering)
    {
        // DispatchProxy.Create returns an object that is both T and Answering; the cast through
        // object reaches that same instance so its Answers can be set.
        var proxy = DispatchProxy.Create<T, Answering>();
        answering = (Answering)(object)proxy;
        return proxy;
    }
}

/// <summary>
/// A Forms application in the light theme whose alerts are recorded and answered with Accept.
/// </summary>
public sealed class FormsHost : IDisposable
{
    public List<string> Alerts { get; } = new List<string>();
    /// <summary>
    /// This value is the result of every alert, so by default the view models see each alert as
    /// confirmed.
    /// </summary>
    public bool Accept { get; set; } = true;

    public FormsHost()
    {
        Forms.Init(new Android.App.Activity(), null);
        // Every host replaces the container, so nothing registered by an earlier test remains.
        // Registrations must therefore come after the host is created.
        IoC.Container = new Container();
        Application.Current = new Application();
        Application.Current.Resources.MergedDictionaries.Add(new CyveTix.App.Themes.LightTheme());
        Application.Current.Resources["TitlebarHeight"] = 56;
        Application.Current.Resources["SingleCellHeight"] = 48;
        // Every Attachment key gets a colour, so lookups of attachment colours find a value.
        foreach (var type in new[] { "Code", "Acrobat", "Picture", "Word", "Excel", "PowerPoint", "Zip", "Text", "Default" })
        {
            Application.Current.Resources["Attachment" + type] = Color.Gray;
        }
        Application.Current.MainPage = new ContentPage { IsPlatformEnabled = true };
        // Xamarin.Forms sends DisplayAlert requests as AlertArguments under Page.AlertSignalName.
        // The handler records the message and completes the alert with Accept, so no dialog is
        // shown.
        MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName, (_, args) => { Alerts.Add(args.Message); args.SetResult(Accept); });
    }

    /// <summary>
    /// Unsubscribing keeps a disposed host from recording the alerts of the next test.
    /// </summary>
    public void Dispose() => MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(this, Page.AlertSignalName);

    public static async Task Until(Func<bool> done)
    {
        // Polls every 10 ms for at most 200 rounds, about two seconds, and returns without error
        // on timeout, so the assertions that follow decide the result.
        for (int i = 0; i < 200 && !done(); i++) await Task.Delay(10);
    }
}

[Collection("IoC")]
public class SigningTests : IDisposable
{
    private readonly FormsHost _host = new FormsHost();
    private readonly FakeRestClient _client = new FakeRestClient();
    /// <summary>
    /// _binary goes to the repository. _uploads is the same proxy seen as Answering, where each
    /// test sets the UploadBinaryData answer and reads the logged calls.
    /// </summary>
    private readonly IBinaryDataSource _binary;
    private readonly Answering _uploads;
    private readonly INavigationService _navigation;
    private readonly Answering _navigated;
    private readonly List<object> _navigatedTo = new List<object>();

    public SigningTests()
    {
        _binary = Answering.Create<IBinaryDataSource>(out _uploads);
        _navigation = Answering.Create<INavigationService>(out _navigated);
        // GoBackToRoot needs an answer, because otherwise a successful signing would throw when it
        // returns to the root.
        _navigated.Answers["GoBackToRoot"] = (_, _) => Task.CompletedTask;
        _navigated.Answers["NavigateTo"] = (_, args) => { _navigatedTo.Add(args[0]); return Task.CompletedTask; };
    }

    public void Dispose() => _host.Dispose();

    private SignRepository Repository() =>
        new SignRepository(new SurveyDataSource(new FakeConnection("http://127.0.0.1:5080", _client), new TranslationEngine(), new FakeReachability(), null), _binary);

    /// <summary>
    /// enterHours becomes SurveyTypeEnterHours, which decides whether a successful signing goes on
    /// to the hour entry screen.
    /// </summary>
    private SignCardViewModel SignCard(bool enterHours)
    {
        var card = new SignCardViewModel(_navigation, Repository())
        {
            Parameter = new SignCardParameter
            {
                SurveyHeaderID = "3",
                AccountName = "Harbour",
                EmailAddresses = new List<string> { "jan@harbour.nl" },
                SurveyTypeEnterHours = enterHours,
                ProjectNumber = "PRJ-3",
                RequestNumber = 4003
            },
            EmailText = "jan@harbour.nl",
            AdditionalRemarks = "All good"
        };
        card.Attach(null);
        // FullName is set after Attach. The sign request's DocumentContent ends with this value.
        card.FullName = "Jan Visser";
        return card;
    }

    /// <summary>The signature drawn full screen comes back to the card.</summary>
    private void Sign(SignCardViewModel card)
    {
        // SignatureTappedCommand navigates with a SignFullScreenParameter, whose SignatureSet
        // callback is how the full-screen pad hands strokes and an image back to the card.
        card.SignatureTappedCommand.Execute(null);
        var full = (SignFullScreenParameter)_navigatedTo.Single();
        // Clearing the record means later Single checks see only the navigation that follows
        // NextCommand.
        _navigatedTo.Clear();
        // One stroke of two points plus a three-byte image; those three bytes are what
        // UploadBinaryData must receive.
        full.SignatureSet(this, new SignFullScreenParameter { Strokes = new[] { new[] { new Point(1, 1), new Point(5, 5) } }, Image = new MemoryStream(new byte[] { 7, 8, 9 }) });
    }

    [Fact]
    public async Task ASignedSurveyUploadsTheSignatureCompletesTheSurveyAndOpensItsHoursWhenItsTypeHasThem()
    {
        byte[] uploaded = null;
        Guid uploadedId = Guid.Empty;
        // Captures the message ID and the bytes of the upload and reports success by returning
        // true.
        _uploads.Answers["UploadBinaryData"] = (_, args) => { uploadedId = (Guid)args[0]; uploaded = (byte[])args[1]; return Task.FromResult(true); };
        // A ReturnValue of 0 leads to the success path here, while -1 in the next test leads to
        // the failure alert.
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ReturnValue\":0}]}}";
        var signed = 0;
        // Counts the Signed messages sent by the card. The subscription ends after the wait, so
        // the count covers only this signing.
        MessagingCenter.Subscribe<ISignCardViewModel>(this, "Signed", _ => signed++);
        var card = SignCard(enterHours: true);
        Sign(card);

        card.NextCommand.Execute(null);
        // Waits for the hour entry navigation, which comes last in the successful flow.
        await FormsHost.Until(() => _navigatedTo.Count > 0);
        MessagingCenter.Unsubscribe<ISignCardViewModel>(this, "Signed");

        Assert.Equal(new byte[] { 7, 8, 9 }, uploaded);
        // Single proves that exactly one request was posted, the sign action itself.
        var sent = _client.Sent.Single();
        Assert.Contains("/services/calvetro.action.rest.svc/CSSSSignSurveyAction_Process", sent.Uri.ToString());
        var input = JObject.Parse(sent.Body)["InputMessage"];
        Assert.Equal("3", (string)input["SurveyHeaderID"]);
        // The upload's Guid is sent as SignatureMessageID, which ties the posted action to the
        // uploaded image.
        Assert.Equal(uploadedId.ToString(), (string)input["SignatureMessageID"]);
        Assert.Equal("jan@harbour.nl", (string)input["Email"]);
        // DocumentContent starts with the additional remarks and ends with the signer's full name.
        Assert.StartsWith("All good", (string)input["DocumentContent"]);
        Assert.EndsWith("Jan Visser", (string)input["DocumentContent"]);
        Assert.Equal(1, signed);
        Assert.Contains("GoBackToRoot", _navigated.Calls);
        // With hours enabled the card goes back to the root and then opens the hour entry screen
        // with the project, request number and account of the card.
        Assert.Contains("NavigateTo<ISurveyHourEntryViewModel>", _navigated.Calls);
        var hours = Assert.IsType<HourEntryViewParameter>(_navigatedTo.Single());
        Assert.Equal(("PRJ-3", 4003, "Harbour"), (hours.ProjectNumber, hours.RequestNumber, hours.AccountName));
    }

    [Fact]
    public async Task AServerThatCannotSignReportsTheFailureAndTheSurveyStaysUnsigned()
    {
        _uploads.Answers["UploadBinaryData"] = (_, _) => Task.FromResult(true);
        _client.Reply = _ => "{\"d\":{\"results\":[{\"ReturnValue\":-1}]}}";
        var card = SignCard(enterHours: false);
        Sign(card);

        card.NextCommand.Execute(null);
        // Waits for both the alert and the end of IsSaving, so the checks run after the command
        // has finished.
        await FormsHost.Until(() => _host.Alerts.Count > 0 && !card.IsSaving);

        Assert.StartsWith("Signing has failed.", _host.Alerts.Single());
        // A failing server response must not lead back to the root.
        Assert.DoesNotContain("GoBackToRoot", _navigated.Calls);
    }

    [Fact]
    public async Task AFailedSignatureUploadSignsNothing()
    {
        // A false result from the upload must stop the signing before the sign action is posted.
        _uploads.Answers["UploadBinaryData"] = (_, _) => Task.FromResult(false);
        var card = SignCard(enterHours: false);
        Sign(card);

        card.NextCommand.Execute(null);
        await FormsHost.Until(() => _host.Alerts.Count > 0 && !card.IsSaving);

        Assert.Empty(_client.Sent);
        // The upload failure shows exactly this text, while the server failure shows a message
        // that only starts with it.
        Assert.Equal("Signing has failed.", _host.Alerts.Single());
    }

    [Fact]
    public async Task AnInvalidEmailAddressStopsTheSigningBeforeAnythingIsSent()
    {
        var card = SignCard(enterHours: false);
        // An address without an at-sign must be rejected by the card's email check.
        card.EmailText = "jan at harbour";
        Sign(card);

        card.NextCommand.Execute(null);
        await FormsHost.Until(() => _host.Alerts.Count > 0);

        Assert.Equal("Invalid email address", _host.Alerts.Single());
        // The email check runs before the upload, so no UploadBinaryData call is logged.
        Assert.DoesNotContain("UploadBinaryData", _uploads.Calls);
    }
}
