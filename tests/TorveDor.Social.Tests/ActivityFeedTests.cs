/*
 * Builds the timeline view model on a started Phone with a new container, a Nothing image engine
 * and a Nothing navigation service, and a FakeExternalDataSource that answers only the first page
 * of posts. The test then shows the screen and waits for the feed to fill. A remembered MainFilter
 * of 1 is what makes the screen ask for the getposts endpoint, as the check on the single endpoint
 * asked shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using TorveDor.Social.DataModels;
using TorveDor.Social.Repositories;
using TorveDor.Social.ViewModels;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// The timeline screen: it opens on the filter the user chose last time and lists that feed.
    /// </summary>
    [Collection("Device database")]
    public class ActivityFeedTests
    {
        [Fact]
        public async Task TheTimelineOpensOnTheRememberedFilterAndListsItsPosts()
        {
            Phone.Start();
            IoC.Container = new Container();
            IoC.Container.RegisterInstance(Nothing.Of<IImageEngine>());
            var navigation = Nothing.Of<INavigationService>();
            IoC.Container.RegisterInstance(navigation);
            var server = new FakeExternalDataSource();
            server.Answers["api/feed/getposts/0"] = new SocialPostListData
            {
                new TorveDor.Social.DataModels.SocialPostData { Id = "m1", Text = "Lunch at noon", Type = 1, CreatedDate = "2026-03-01T10:00:00", CreatorName = "Ann", CreatorLink = "/docs/Person.aspx?ID=4" }
            };
            var app = FakeApplicationInfo.Create(262);
            var settings = new SocialSettings { TimelineFilterOption = new FilterSettings { SelectedFilters = new Dictionary<string, int> { { "MainFilter", 1 } } } };
            // Only the data source and app info are given to the repository; the feed fetch needs
            // nothing else. The navigation instance passed here is the same one registered in the
            // container.
            var timeline = new ActivityFeedViewModel(new SocialRepository(null, server, null, app, null), navigation, app, settings, Nothing.Of<ISettingsDataSource>());

            // Attach followed by ViewIsAppearing starts the load, which finishes in the
            // background.
            timeline.Attach(null);
            timeline.ViewIsAppearing(null, EventArgs.Empty);
            // Checks up to 100 times at 20 ms intervals, about two seconds, and stops as soon as a
            // post arrives. The assertions run either way.
            for (var i = 0; i < 100 && timeline.FeedList.Count == 0; i++)
            {
                await Task.Delay(20);
            }

            Assert.Equal("api/feed/getposts/0", server.Asked.Single());
            Assert.Equal("Lunch at noon", timeline.FeedList.Single().Content);
            // The sender id 4 is taken from the ID=4 in the creator link.
            Assert.Equal(4, timeline.FeedList.Single().Post.SenderResId);
            Assert.True(timeline.ShowNewPostButton);
        }
    }
}
