/*
 * Checks two request screens against the app's own setup: the calendar's week strip, and the
 * visibility flags of the project-hours edit card. The constructor builds a fresh DryIoc
 * container, publishes it through the static IoC.Container and installs an Application that
 * carries the theme resources. HourCard.Open then registers its answering services in that same
 * container, so the card and anything resolving through IoC see the same instances.
 */
using System;
using System.Linq;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.DataSources;
using CyveTix.DataSources.Interfaces;
using CyveTix.Synergy.Interfaces;
using DryIoc;
using TorveDor.Request.Controls;
using TorveDor.Request.DataModels;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using Xamarin.Forms;
using Xunit;
using static TorveDor.Request.Tests.RequestWorkflowTests;

namespace TorveDor.Request.Tests;

/// <summary>The week strip of the calendar and the project-hours card's fields.</summary>
[Collection("IoC")]
public class RequestControlsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test and replaces the
    /// static container and the Application.Current left by earlier tests. The collection attribute
    /// keeps tests that share this static state from running in parallel.
    /// </summary>
    public RequestControlsTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        var container = new Container();
        new DependencyRegistrator(container, new NavigationService()).Register<ITranslationEngine, TranslationEngine>(Reuse.Singleton);
        IoC.Container = container;
        // the app's light theme, common styles and values
        var resources = new CyveTix.App.Themes.LightTheme();
        resources.MergedDictionaries.Add(new CyveTix.App.Themes.CommonStyles());
        resources.MergedDictionaries.Add(new CyveTix.App.Themes.Values());
        Application.Current = new Application { Resources = resources };
    }

    [Fact]
    public void TheWeekStripGivenAnotherWeekShowsThatWeeksDates()
    {
        var week = new WeekControl { BindingContext = new CalendarData(new DateTime(2026, 12, 7)) };
        // Init runs against the first binding context, and the test then swaps in a context a week
        // later. The assertion therefore checks that the strip follows a change of context, not
        // just the context it started with.
        week.Init();

        week.BindingContext = new CalendarData(new DateTime(2026, 12, 14));

        // Reads the day number from the NumberLabel inside the MondayControl and SundayControl
        // children; a renamed child makes the cast or the Text access throw. The expected 14 and
        // 20 are six days apart: the first and last day of the newly bound week.
        var days = new[] { "Monday", "Sunday" }.Select(d => ((Label)((DayControl)week.FindByName(d + "Control")).FindByName("NumberLabel")).Text);
        Assert.Equal(new[] { "14", "20" }, days);
    }

    private class HourCard : ProjectHourEditCardViewModel
    {
        /// <summary>
        /// Drives the card's preparation steps directly: the request is set first, then its
        /// properties are prepared from a list, then the attachment bar is redrawn in edit mode.
        /// The base receives nulls for two of its services.
        /// </summary>
        public HourCard(Models.Request request, IRequestRepository requests, IApplicationInfo info)
            : base(new NavigationService(), null, null, requests, info)
        {
            CurrentRequest = request;
            OnPrepareProperties(request.RequestProperties.ToList());
            AttachmentBar.RedrawAttachments(request, TorveDor.Request.ViewModels.CardMode.Edit);
        }

        /// <summary>Opens the card on a request, with the repositories and services that it looks up.</summary>
        public static HourCard Open(Models.Request request)
        {
            // Answering.Create returns the service together with its answer table. The two getter
            // entries give the card empty user and server info, and the same instances are
            // registered in the per-test container so that lookups through IoC match the
            // constructor's arguments.
            var requests = Answering.Create<IRequestRepository>(out _);
            var info = Answering.Create<IApplicationInfo>(out var infoAnswers);
            infoAnswers.Answers["get_UserInfo"] = _ => new CyveTix.Models.UserInfo();
            infoAnswers.Answers["get_ServerInfo"] = _ => new CyveTix.Models.ServerInfo();
            IoC.Container.RegisterInstance(Answering.Create<CyveTix.App.Interfaces.ILocale>(out _));
            IoC.Container.RegisterInstance(info);
            IoC.Container.RegisterInstance(requests);
            return new HourCard(request, requests, info);
        }
    }

    [Fact]
    public void ClearingTheProjectOfAnEntryWhoseDefinitionHasNoAccountHidesTheProjectsFields()
    {
        var request = new Models.Request { RequestId = Guid.NewGuid(), RequestType = 6, IsNew = true };
        // The request has a ProjectNumber with a value and an ItemCode but no AccountID property,
        // so the project starts visible, and clearing it must hide the fields that depend on it.
        request.RequestProperties.Add(new RequestProperty<string> { Name = "ProjectNumber", Value = "P1", BrowserDisplayDescription = "Pump replacement" });
        request.RequestProperties.Add(new RequestProperty<string> { Name = "ItemCode" });
        var card = HourCard.Open(request);
        Assert.True(card.IsProjectVisible);

        card.ProjectField.Clear();

        Assert.False(card.IsDependingFieldsVisible);
        Assert.False(card.IsActivityVisible);
    }

    [Fact]
    public void AnEntryWhoseDefinitionHasNoProjectOpensWithoutTheProjectsFields()
    {
        var request = new Models.Request { RequestId = Guid.NewGuid(), RequestType = 4, IsNew = true };
        // Here AccountID and ItemCode are present but ProjectNumber is absent, so neither the
        // project nor its dependent fields show.
        request.RequestProperties.Add(new RequestProperty<Guid?> { Name = "AccountID" });
        request.RequestProperties.Add(new RequestProperty<string> { Name = "ItemCode" });
        var card = HourCard.Open(request);

        Assert.False(card.IsProjectVisible);
        Assert.False(card.IsDependingFieldsVisible);
    }
}
