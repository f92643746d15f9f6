/*
 * Checks the request type list view model and the duration picker used by hour entries. The
 * constructor installs the shared container and a new application with the height resources the
 * views read. The IoC collection keeps this setup from running at the same time as other tests
 * that replace it. Category builds a request type category from pairs of id and description. The
 * type list tests drive the view model over a fake repository: one checks grouping and search, the
 * other that a failed load shows its error and keeps loading until the alert is answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using TorveDor.Request.Helpers;
using DryIoc;
using TorveDor.Request.HourEntry.Controls.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xunit;
using static TorveDor.Request.Tests.RequestWorkflowTests;

namespace TorveDor.Request.Tests;

[Collection("IoC")]
public class RequestTypeListTests
{
    public RequestTypeListTests()
    {
        Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
        var container = new Container();
        new DependencyRegistrator(container, new NavigationService()).Register<ITranslationEngine, TranslationEngine>(Reuse.Singleton);
        IoC.Container = container;
        // the title bar takes its height from the application's resources
        Xamarin.Forms.Application.Current = new Xamarin.Forms.Application();
        Xamarin.Forms.Application.Current.Resources["TitlebarHeight"] = 56;
        Xamarin.Forms.Application.Current.Resources["SingleCellHeight"] = 48;
    }

    private static RequestTypeCategory Category(string name, params (int id, string description)[] types)
    {
        var category = new RequestTypeCategory { CategoryDescription = name };
        category.RequestTypes.AddRange(types.Select(t => new RequestType { ID = t.id, RequestTypeDescription = t.description }));
        return category;
    }

    [Fact]
    public void TheRecentlyUsedTypesComeFirstEmptyCategoriesAreLeftOutAndSearchFindsByNameOrNumber()
    {
        var requests = Answering.Create<IRequestRepository>(out var answers);
        RequestTypeListMode? askedMode = null;
        // The recent types come from their own call and are shown under a Recent header, whatever
        // name their category has.
        answers.Answers["GetRecentRequestTypeList"] = args => Task.FromResult(new List<RequestTypeCategory> { Category("recent", (1, "Leave")) });
        answers.Answers["GetRequestTypeList"] = args =>
        {
            // The mode argument is recorded so the test can check that the normal list is asked
            // for.
            askedMode = (RequestTypeListMode)args[0];
            return Task.FromResult(new List<RequestTypeCategory> { Category("HR", (1, "Leave"), (12, "Sick leave")), Category("Empty"), Category("Finance", (120, "Purchase")) });
        };
        var list = new RequestTypeListViewModel(new NavigationService(), requests);

        // The fakes return completed tasks, so the loading has finished by the time Attach
        // returns.
        list.Attach(null);

        Assert.Equal(RequestTypeListMode.Normal, askedMode);
        // The Empty category has no types and gets no group.
        Assert.Equal(new[] { "Recent", "HR", "Finance" }, list.RequestTypeList.Select(g => g.GroupHeader));
        Assert.Equal(new[] { "Leave" }, list.RequestTypeList[0].Select(c => c.Description));
        Assert.False(list.NoDataFound);

        // Search gathers its matches into one group and ignores case: leave finds both Leave and
        // Sick leave.
        list.SearchOverlay.SearchText = "leave";
        list.SearchOverlay.SearchCommand.Execute(null);
        Assert.Equal(new[] { 1, 12 }, list.RequestTypeList.Single().Select(c => c.Item.ID));

        // A number matches every id that contains it, so 12 finds 12 and 120 but not 1.
        list.SearchOverlay.SearchText = "12";
        list.SearchOverlay.SearchCommand.Execute(null);
        Assert.Equal(new[] { 12, 120 }, list.RequestTypeList.Single().Select(c => c.Item.ID));

        // No match leaves one empty group and turns NoDataFound on.
        list.SearchOverlay.SearchText = "travel";
        list.SearchOverlay.SearchCommand.Execute(null);
        Assert.Empty(list.RequestTypeList.Single());
        Assert.True(list.NoDataFound);
    }

    [Fact]
    public void WhenTheTypesCannotBeLoadedTheErrorIsShownAndTheLoadingStopsAfterwards()
    {
        var page = new Xamarin.Forms.ContentPage();
        // a page sends its alerts to the platform only once it is shown
        page.IsPlatformEnabled = true;
        Xamarin.Forms.Application.Current.MainPage = page;
        Xamarin.Forms.Internals.AlertArguments alert = null;
        // The alert is stored unanswered, so the test can check the state while it is still open.
        Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Page, Xamarin.Forms.Internals.AlertArguments>(this, Xamarin.Forms.Page.AlertSignalName, (_, args) => alert = args);
        var requests = Answering.Create<IRequestRepository>(out var answers);
        // The recent list fails with a faulted task.
        answers.Answers["GetRecentRequestTypeList"] = args => Task.FromException<List<RequestTypeCategory>>(new InvalidOperationException("offline"));
        var list = new RequestTypeListViewModel(new NavigationService(), requests);

        try
        {
            list.Attach(null);

            Assert.Contains("offline", alert?.Message ?? string.Empty);
            // Loading stays on while the alert is open, and ends only after SetResult answers the
            // alert.
            Assert.True(list.IsLoading);
            alert.SetResult(false);
            Assert.False(list.IsLoading);
            Assert.Null(list.RequestTypeList);
            // Once the recent call fails, the full type list is never requested and the list stays
            // null.
            Assert.DoesNotContain("GetRequestTypeList", answers.Calls);
        }
        finally
        {
            // Unsubscribing in finally keeps a failed assert from leaving the handler registered
            // for later tests.
            Xamarin.Forms.MessagingCenter.Unsubscribe<Xamarin.Forms.Page, Xamarin.Forms.Internals.AlertArguments>(this, Xamarin.Forms.Page.AlertSignalName);
        }
    }

    [Fact]
    public void TheDurationPickerRoundsToFiveMinutesAndHandsBackHours()
    {
        // 1.99 hours is 119.4 minutes and shows as 1:55, while 7.26 hours is 435.6 minutes and
        // shows as 7:15, so both are cut down to a multiple of five minutes.
        var picker = new DurationPickerViewModel { Parameter = 1.99 };
        Assert.Equal((1, 55), (picker.Hours, picker.Minutes));

        picker.Parameter = 7.26;
        Assert.Equal((7, 15), (picker.Hours, picker.Minutes));

        // A negative value shows as 0:00.
        picker.Parameter = -3;
        Assert.Equal((0, 0), (picker.Hours, picker.Minutes));

        double? done = null;
        picker.DoneTapped += (_, hours) => done = hours;
        picker.Hours = 2;
        picker.Minutes = 30;
        // Done hands back hours as a fraction: 2 hours and 30 minutes give 2.5.
        picker.DoneCommand.Execute(null);
        Assert.Equal(2.5, done);
    }
}
