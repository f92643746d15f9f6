/*
 * Tests ReportRepository's settings queries, ReportsViewModel's list and the URL it opens, and
 * ReportCardViewModel's paging. Repository calls go through a real SynergyDataSource to a
 * FakeRestClient. Navigation, the reports helper and the application info are Recorder<T> proxies,
 * whose recorded calls the tests inspect. Settings builds the reply: report names and links as two
 * parallel arrays, which the repository pairs by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Tests;
using TorveDor.Report.Helpers;
using TorveDor.Report.Models;
using TorveDor.Report.Repositories;
using TorveDor.Report.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Report.Tests;

/// <summary>
/// An interface's stand-in that records each call by member name with its arguments and answers
/// with default values (completed tasks).
/// </summary>
public class Recorder<T> : DispatchProxy where T : class
{
    /// <summary>
    /// Arguments are kept as the raw object array, so a test can cast one back to its real type, as
    /// Opened does.
    /// </summary>
    public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

    /// <summary>
    /// Returns the same object twice: typed as T for the code under test, and as the recorder for
    /// assertions.
    /// </summary>
    public static (T Proxy, Recorder<T> Recorder) Create()
    {
        var proxy = Create<T, Recorder<T>>();
        return (proxy, (Recorder<T>)(object)proxy);
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        Calls.Add((method.Name, args));
        var type = method.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        // Unlike Stub<T>, there is no Task<T> case, so such methods return null.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

/// <summary>
/// The report list's query, the list and the report it opens, and the report card's paging.
/// </summary>
public partial class ReportTests
{
    private const string Server = "http://127.0.0.1:5080";
    private readonly FakeRestClient _client = new FakeRestClient();
    private readonly FakeConnection _connection;
    private readonly ReportRepository _repository;

    public ReportTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        var resources = new Application().Resources.MergedDictionaries;
        resources.Add(new CyveTix.App.Themes.Values());
        resources.Add(new CyveTix.App.Themes.LightTheme());
        CyveTix.App.IoC.Container = new DryIoc.Container();
        _connection = new FakeConnection(Server, _client);
        _repository = new ReportRepository(new SynergyDataSource(_connection, new TranslationEngine(), new FakeReachability(), null));
    }

    /// <summary>
    /// Builds a one-row GetSettings reply. Names go in SettingValue1 and links in SettingValue2, in
    /// the same order. For example, ("A", "u") gives SettingValue1 ["A"] and SettingValue2 ["u"].
    /// </summary>
    private static string Settings(params (string Name, string Url)[] reports) =>
        "{\"d\":{\"results\":[{\"SettingName\":\"x\",\"SettingValue1\":{\"results\":[" + string.Join(",", reports.Select(r => "\"" + r.Name + "\"")) +
        "]},\"SettingValue2\":{\"results\":[" + string.Join(",", reports.Select(r => "\"" + r.Url + "\"")) + "]}}]}}";

    [Fact]
    public async Task MenuAndAccountReports_AskForTheirOwnSetting_AndPairNamesWithLinksByIndex()
    {
        _client.Reply = _ => Settings(("Revenue", "SSRSReportBrowser.aspx?Report=Rev"), ("Open", "SSRSReportBrowser.aspx?Report=Open"));

        var menu = await _repository.GetMenuReports();
        await _repository.GetAccountReports();

        // Reports come from one POST to the action service. The body names the setting, which
        // differs between menu reports and account reports.
        Assert.Equal(Server + "/services/calvetro.action.rest.svc/GetSettings_Process", _client.Sent[0].Uri.ToString());
        Assert.Contains("'Settings' : 'MobileReportCRMAppMainMenu'", _client.Sent[0].Body);
        Assert.Contains("'Settings' : 'MobileReportAccountCard'", _client.Sent[1].Body);
        Assert.Equal(new[] { ("Revenue", "SSRSReportBrowser.aspx?Report=Rev"), ("Open", "SSRSReportBrowser.aspx?Report=Open") },
            menu.Select(r => (r.Name, r.Url)));
    }

    [Fact]
    public async Task Reports_WithNoSettingRow_AreAnEmptyList()
    {
        // No settings row gives an empty list, not an error.
        _client.Reply = _ => "{\"d\":{\"results\":[]}}";

        Assert.Empty(await _repository.GetMenuReports());
    }

    /// <summary>
    /// Sets a one-report reply, attaches the list and taps its only report. Single throws if the
    /// list loaded anything other than exactly one.
    /// </summary>
    private (ReportsViewModel List, Recorder<INavigationService> Navigation) OpenList(ReportsMonitorItem parameter)
    {
        _client.Reply = _ => Settings(("Revenue", "SSRSReportBrowser.aspx?Report=Rev"));
        var (navigation, recorder) = Recorder<INavigationService>.Create();
        var list = new ReportsViewModel(_repository, _connection, navigation) { Parameter = parameter };
        list.Attach(null);
        list.TapCommand.Execute(list.Reports.Single());
        return (list, recorder);
    }

    /// <summary>
    /// Requires exactly one NavigateToEntity call, with "Report" as the entity, and returns its
    /// parameter.
    /// </summary>
    private static WebViewerNavigationParameter Opened(Recorder<INavigationService> navigation)
    {
        var call = Assert.Single(navigation.Calls, c => c.Name == nameof(INavigationService.NavigateToEntity));
        Assert.Equal("Report", call.Args[0]);
        return (WebViewerNavigationParameter)call.Args[1];
    }

    [Fact]
    public void AccountList_ShowsTheAccountsReports_AndOpensTheTappedOneForThatAccount()
    {
        var account = Guid.NewGuid();

        var (list, navigation) = OpenList(new ReportsMonitorItem { IsAccount = true, AccountId = account });

        Assert.Contains("MobileReportAccountCard", _client.Sent.Single().Body);
        Assert.Equal("Revenue", list.Reports.Single().Description);
        var report = Opened(navigation);
        // The opened URL is the server, "/docs/" and the stored relative link, with "&Account="
        // and the account Guid appended for account reports.
        Assert.Equal(new Uri(Server + "/docs/SSRSReportBrowser.aspx?Report=Rev&Account=" + account), report.Uri);
        Assert.Equal("Revenue", report.Title);
    }

    [Fact]
    public void MenuList_ShowsTheMenuReports_AndOpensTheTappedOneWithoutAnAccount()
    {
        var (_, navigation) = OpenList(null);

        Assert.Contains("MobileReportCRMAppMainMenu", _client.Sent.Single().Body);
        // The menu list appends no Account parameter.
        Assert.Equal(new Uri(Server + "/docs/SSRSReportBrowser.aspx?Report=Rev"), Opened(navigation).Uri);
    }

    /// <summary>
    /// Opens a card on the given URL with the title "Revenue". The helper's recorded calls are
    /// returned for inspection.
    /// </summary>
    private (ReportCardViewModel Card, Recorder<IReportsHelper> Helper) OpenCard(string url)
    {
        var (helper, recorder) = Recorder<IReportsHelper>.Create();
        var card = new ReportCardViewModel(Recorder<INavigationService>.Create().Proxy, helper, Recorder<IApplicationInfo>.Create().Proxy)
        {
            Parameter = new WebViewerNavigationParameter(new Uri(url), "Revenue", true),
        };
        card.Attach(null);
        return (card, recorder);
    }

    /// <summary>
    /// Reads the URL the card's web view is currently set to show.
    /// </summary>
    private static string Shown(ReportCardViewModel card) => ((UrlWebViewSource)card.Source).Url;

    [Fact]
    public void Card_WithAPageCount_PagesThroughTheReport_AndStopsAtEitherEnd()
    {
        // rco:Numpages gives the page count and rc:StartPage the current page. Together they drive
        // the "1/3" subtitle and which buttons are enabled.
        var url = Server + "/docs/SSRSReportBrowser.aspx?Report=Rev&rco:Numpages=3&rc:StartPage=1";

        var (card, helper) = OpenCard(url);

        // The helper is called once with the opened URI.
        Assert.Equal(new Uri(url), Assert.Single(helper.Calls).Args[0]);
        Assert.Equal(new Uri(url).AbsoluteUri, Shown(card));
        Assert.Equal(("Revenue", "1/3", false, true), (card.Titlebar.Title, card.Titlebar.SubTitle, card.PreviousEnabled, card.NextEnabled));

        card.NextCommand.Execute(null);
        // Next rewrites StartPage to 2 and adds IsUsedAsBrowser=false. The colon may come back
        // encoded as %3a, so the match ignores case.
        Assert.Contains("rc%3aStartPage=2", Shown(card), StringComparison.OrdinalIgnoreCase);
        Assert.Contains("IsUsedAsBrowser=false", Shown(card));
        Assert.Equal(("2/3", true, true), (card.Titlebar.SubTitle, card.PreviousEnabled, card.NextEnabled));

        card.NextCommand.Execute(null);
        // On page 3 of 3, Next is disabled and Previous stays enabled.
        Assert.Equal(("3/3", true, false), (card.Titlebar.SubTitle, card.PreviousEnabled, card.NextEnabled));

        card.PreviousCommand.Execute(null);
        Assert.Contains("rc%3aStartPage=2", Shown(card), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public void Card_WithoutAPageCount_HidesPaging()
    {
        var (card, _) = OpenCard(Server + "/docs/SSRSReportBrowser.aspx?Report=Rev");

        // With no Numpages in the URL, paging is hidden, both buttons are disabled and there is no
        // subtitle.
        Assert.Equal((false, false, false), (card.NavigationVisible, card.PreviousEnabled, card.NextEnabled));
        Assert.True(string.IsNullOrEmpty(card.Titlebar.SubTitle));
    }
}
