/*
 * Marks an open deal as lost through the lost-deal screen, over a real repository and a REST
 * client that answers reason and account lookups. Settings on the application info make the save
 * depend on the reason and competitor fields. The first save with both fields empty must send no
 * POST. Each field's button then opens a browser, recorded by the navigation proxy, whose single
 * row is tapped. The second save posts the lost status with the picked codes and names and raises
 * the success event.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.Helpers.Collections;
using CyveTix.Models;
using CyveTix.Tests;
using TorveDor.Opportunity.Repositories;
using TorveDor.Opportunity.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TorveDor.Opportunity.Tests;

[Collection("Forms")]
public class OpportunityLostTests
{
    [Fact]
    public async Task ADealIsMarkedLostOnlyWithAReasonAndACompetitorPickedFromTheirBrowsers()
    {
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = new Application
        {
            Resources = new ResourceDictionary { { "PageBackground", Color.White }, { "RoundButtonColor", Color.Blue }, { "ButtonsHaveExtraBorders", false }, { "TitlebarHeight", 56 }, { "SingleCellHeight", 48 } },
            MainPage = new ContentPage()
        };
        var client = new FakeRestClient
        {
            Reply = sent => sent.Uri.ToString().Contains("/OpportunityReason")
                ? "{\"d\":{\"results\":[{\"Code\":\"PR\",\"Description\":\"Price\"}]}}"
                : sent.Uri.ToString().Contains("/OpportunityAccount")
                    ? "{\"d\":{\"results\":[{\"AccountID\":\"00000000-0000-0000-0001-000000000009\",\"AccountName\":\"Rival BV\"}]}}"
                    : ""
        };
        var dataSource = new SynergyDataSource(new FakeConnection("http://127.0.0.1:5080", client), new TranslationEngine(), new FakeReachability(), null);
        var info = new OpportunityRepositoryTests.TestApplicationInfo
        {
            ServerInfo = new ServerInfo { ServerVersion = 268 }, UserInfo = new UserInfo { ResourceId = 42 },
            SynergySettings = new SynergySettingsCollection { new SynergySetting { Name = "ReasonLost", Value = true }, new SynergySetting { Name = "LostToCompetitor", Value = null } }
        };
        var navigation = DispatchProxy.Create<INavigationService, RecordingNavigation>();
        var shown = ((RecordingNavigation)(object)navigation).Shown;
        var lost = new OpportunityLostViewModel(new OpportunityRepository(dataSource, info), info, navigation)
        {
            Parameter = new Models.Opportunity { Id = 7, Description = "Fleet renewal", Currency = "EUR", DealStatus = "U" }
        };
        var marked = false;
        // Raised once the save has gone through, which the test polls for.
        lost.FailedWithSuccess += (sender, args) => marked = true;
        lost.Attach(null);
        // Waits for the screen to finish loading before the first save.
        for (int i = 0; i < 50 && lost.IsLoading; i++) await Task.Delay(10);

        // Both fields are still empty, so nothing is posted.
        lost.SaveCommand.Execute(null);
        Assert.DoesNotContain(client.Sent, s => s.Method == "POST");

        foreach (var field in new[] { lost.ReasonField, lost.CompetitorField })
        {
            ((IButtonController)field.View.FindByName<Button>("TheClicker")).SendClicked();
            var browser = Assert.IsType<OpportunityLostBrowserViewModel>(shown.Last());
            // Tapping the browser's only row fills the field with that row's text and code.
            browser.ItemTappedCommand.Execute(browser.Rows.Single());
        }
        lost.SaveCommand.Execute(null);
        // Waits up to 50 × 10 ms for the success event.
        for (int i = 0; i < 50 && !marked; i++) await Task.Delay(10);

        Assert.True(marked);
        Assert.Equal(new[] { "Price", "Rival BV" }, new[] { lost.ReasonField.TextValue, lost.CompetitorField.TextValue });
        // Exactly one POST is sent. Its body pairs DealStatus 'L' with the reason code, the
        // competitor's account id and the competitor's name.
        var body = client.Sent.Single(s => s.Method == "POST").Body;
        Assert.Contains("'DealStatus': 'L'", body);
        Assert.Contains("'LostReason': 'PR'", body);
        Assert.Contains("'LostTo': '00000000-0000-0000-0001-000000000009'", body);
        Assert.Contains("'LostToName': 'Rival BV'", body);
    }
}
