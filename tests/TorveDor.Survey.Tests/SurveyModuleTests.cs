/*
 * Registers the survey module into a fresh DryIoc container through a DependencyRegistrator, then
 * checks that every screen view model the survey jobs open has a default registration and that the
 * survey entity loader is registered.
 */
using System;
using CyveTix.App.Helpers;
using DryIoc;
using TorveDor.Survey.ViewModels;
using Xunit;

namespace TorveDor.Survey.Tests;

public class SurveyModuleTests
{
    [Fact]
    public void EveryScreenThatTheSurveyJobsOpenIsRegistered()
    {
        var container = new Container();
        SurveyModule.Register(new DependencyRegistrator(container, new NavigationService()));

        var screens = new[]
        {
            typeof(ISurveyListViewModel), typeof(ISurveyHeaderViewModel), typeof(ISurveyGroupViewModel), typeof(ISurveyQAViewModel),
            typeof(ISurveyAllQAViewModel), typeof(ISurveyHourEntryViewModel), typeof(ISignCardViewModel), typeof(ISignFullScreenViewModel),
            typeof(IItemBrowserViewModel), typeof(IEmailBrowserViewModel)
        };
        // Passing null as the key checks the unkeyed registration, and the type name as the
        // message makes a failure say which screen is missing.
        Assert.All(screens, type => Assert.True(container.IsRegistered(type, null), type.Name));
        // The Guid entity loader counts only under the "Survey" key.
        Assert.True(container.IsRegistered<IEntityLoader<Guid>>("Survey"));
    }
}
