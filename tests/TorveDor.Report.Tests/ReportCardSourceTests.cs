using System;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.Synergy.Interfaces;
using TorveDor.Report.Helpers;
using TorveDor.Report.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Report.Tests;

/// <summary>
/// The report card's web view shows the page the card sets, at opening and after paging: the
/// card's Source tells its bindings when it changes. Part of ReportTests, whose constructor starts
/// Forms for the card's views.
/// </summary>
public partial class ReportTests
{
    [Fact]
    public void TheBoundWebViewShowsTheOpenedPageAndEachNextPage()
    {
        var url = "http://server.example/docs/SSRSReportBrowser.aspx?Report=Rev&rco:Numpages=2&rc:StartPage=1";
        var card = new ReportCardViewModel(Recorder<INavigationService>.Create().Proxy, Recorder<IReportsHelper>.Create().Proxy, Recorder<IApplicationInfo>.Create().Proxy)
        {
            Parameter = new WebViewerNavigationParameter(new Uri(url), "Revenue", true),
        };
        // What a web view bound to Source hears: each page the card shows, as it shows it.
        var shown = new List<string>();
        card.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == nameof(ReportCardViewModel.Source)) shown.Add(((UrlWebViewSource)card.Source).Url);
        };

        card.Attach(null);
        card.NextCommand.Execute(null);

        Assert.Equal(2, shown.Count);
        Assert.Equal(new Uri(url).AbsoluteUri, shown[0]);
        Assert.Contains("rc%3aStartPage=2", shown[1], StringComparison.OrdinalIgnoreCase);
    }
}
