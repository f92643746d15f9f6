/*
 * Tests the activity-feed post cell: the model's like handling and visibility flags, the bound
 * cell view, the reshare preview, and photo loading while the thread pool is saturated. Nothing is
 * a DispatchProxy that answers every interface call with a default value or a completed task.
 * Loads extends Nothing and records the addresses passed to LoadImage. Each test gets a fresh
 * container holding a Nothing image engine, and Post builds the sample post that tests then
 * adjust.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.DataSources.Interfaces;
using DryIoc;
using TorveDor.Social.CellModels;
using TorveDor.Social.Helpers;
using TorveDor.Social.Models;
using Xunit;

namespace TorveDor.Social.Tests
{
    /// <summary>
    /// The phone the screens run on: Forms started on the Android stand-in, with the app's light
    /// theme, common styles and values.
    /// </summary>
    public static class Phone
    {
        /// <summary>
        /// Replaces Application.Current on every call, so each test gets a new application whose
        /// resources are the light theme plus the merged common styles and values.
        /// </summary>
        public static void Start()
        {
            Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
            var resources = new CyveTix.App.Themes.LightTheme();
            resources.MergedDictionaries.Add(new CyveTix.App.Themes.CommonStyles());
            resources.MergedDictionaries.Add(new CyveTix.App.Themes.Values());
            Xamarin.Forms.Application.Current = new Xamarin.Forms.Application { Resources = resources };
        }
    }

    /// <summary>
    /// A service that has nothing: every call answers the default value (no picture, no image).
    /// </summary>
    public class Nothing : DispatchProxy
    {
        public static T Of<T>() => DispatchProxy.Create<T, Nothing>();

        /// <summary>
        /// The answer depends only on the return type, never on the arguments: a plain Task
        /// completes at once, and Task&lt;T&gt; completes holding the default of T.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var type = targetMethod.ReturnType;
            if (type == typeof(System.Threading.Tasks.Task))
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Threading.Tasks.Task<>))
            {
                // T is known only at run time, so FromResult is closed over it by reflection; for
                // example, Task<int> yields a finished task holding 0, and Task<string> one
                // holding null.
                var result = type.GetGenericArguments()[0];
                var value = result.IsValueType ? Activator.CreateInstance(result) : null;
                return typeof(System.Threading.Tasks.Task).GetMethod(nameof(System.Threading.Tasks.Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { value });
            }

            // Activator.CreateInstance on a value type gives its zeroed default, such as false for
            // bool; void is excluded because it cannot be instantiated, and it gets null like
            // reference types.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// What a post in the activity feed shows, and what a tap on its like button tells the feed.
    /// </summary>
    [Collection("Device database")]
    public class TimeLineCellModelTests
    {
        public TimeLineCellModelTests()
        {
            Phone.Start();
            IoC.Container = new Container();
            IoC.Container.RegisterInstance(Nothing.Of<IImageEngine>());
        }

        private static SocialPost Post()
        {
            return new SocialPost
            {
                Identifier = "p1",
                Type = PostType.normal,
                Content = "Hello",
                SenderName = "Ann",
                SenderResId = 4,
                CanLike = true,
                LikeInfo = new SocialLikeInfo { NumberOfLikes = 2, LikeStatus = true },
                Comments = new List<SocialComment>(),
                AttachedObjects = new List<SocialAttachedArray>()
            };
        }

        [Fact]
        public void ALikeIsReportedWithTheStateBeforeTheTapThenTheCellFlips()
        {
            var cell = new TimeLineCellModel(Post(), FakeApplicationInfo.Create(262), null);
            bool? likedWhenReported = null;
            // The handler records LikeStatus at the moment the event fires. The sample post starts
            // liked, so a true here shows the event was raised before the cell flipped the status.
            cell.LikeTapped += (sender, post) => likedWhenReported = post.LikeInfo.LikeStatus;

            cell.HandleLikeClick();

            Assert.True(likedWhenReported);
            Assert.False(cell.Post.LikeInfo.LikeStatus);
            Assert.Equal("1", cell.BottomBar.LikeCount);
        }

        [Fact]
        public void AReshareShowsTheOriginalAndOneLinkedEntityGetsItsBlock()
        {
            var post = Post();
            post.OriginalPost = new SocialPost { Identifier = "o", SenderName = "Bob", Content = "Original", SenderResId = 5, AttachedObjects = new List<SocialAttachedArray>() };
            post.AttachedObjects.Add(new SocialAttachedArray { Type = SocialAttachmentType.account, Items = new List<BaseSocialAttachedObject> { new SocialAttachedAccount { FriendlyName = "Acme" } } });

            var cell = new TimeLineCellModel(post, FakeApplicationInfo.Create(262), null);

            Assert.True(cell.ReshareVisible);
            Assert.Equal("Bob", cell.ReshareContainer.SenderName);
            Assert.True(cell.IsSingleEntityVisible);
            Assert.True(cell.IsContentVisible);
            Assert.False(cell.IsNewsVisible);
        }

        [Fact]
        public void TheFeedCellShowsThePostItIsGiven()
        {
            var view = new TorveDor.Social.CellViews.TimeLineCellView();
            view.BindingContext = new TimeLineCellModel(Post(), FakeApplicationInfo.Create(262), null);

            // Each label is found by name in the view. The like count 2 comes from the sample
            // post, and the reshare block stays hidden because the post has no original.
            Assert.Equal("Ann", ((Xamarin.Forms.Label)view.View.FindByName("SenderName")).Text);
            Assert.Equal("Hello", ((Xamarin.Forms.Label)view.View.FindByName("PostFormattedContent")).Text);
            Assert.Equal("2", ((Xamarin.Forms.Label)view.View.FindByName("LikeCount")).Text);
            Assert.False(((Xamarin.Forms.View)view.View.FindByName("ReshareContainer")).IsVisible);
        }

        [Fact]
        public void TheResharePreviewShowsWhenTheSharedPostWasWritten()
        {
            var post = Post();
            post.CreatedDateFormatted = "11 Dec 2026 11:00";

            var preview = new TorveDor.Social.ViewModels.ResharePreviewCellModel(post);

            Assert.Equal(("Ann", "11 Dec 2026 11:00"), (preview.SenderName, preview.DateLabel));
        }

        /// <summary>An image engine that has nothing, and notes the pictures it is asked to load.</summary>
        public class Loads : Nothing
        {
            /// <summary>
            /// This bag is static and never cleared, so it collects addresses from every proxy and
            /// every test in the process. It is concurrent because loads may come from pool
            /// threads, and the final assertion only checks containment.
            /// </summary>
            public static readonly System.Collections.Concurrent.ConcurrentBag<string> Asked = new System.Collections.Concurrent.ConcurrentBag<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "LoadImage")
                {
                    // The first argument of LoadImage is taken as the image address; every call
                    // still gets the default answer from Nothing.
                    Asked.Add((string)args[0]);
                }

                return base.Invoke(targetMethod, args);
            }
        }

        [Fact]
        public async Task APostsPhotosAreLoadedWhenItsCellAppearsRightAfterItIsBuiltOnABusyPhone()
        {
            // the image loader keeps the engine it found first
            typeof(CyveTix.App.Helpers.ImageLoader).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DispatchProxy.Create<IImageEngine, Loads>());
            IoC.Container.RegisterInstance(Nothing.Of<CyveTix.App.Interfaces.IMediaHandler>());
            var post = Post();
            var photos = new[] { "https://img/a.jpg", "https://img/b.jpg" };
            post.AttachedObjects.Add(new SocialAttachedArray { Type = SocialAttachmentType.photo, Items = photos.Select(p => (BaseSocialAttachedObject)new SocialAttachedPhoto { src = p }).ToList() });

            // a busy phone: every worker thread is taken while the cell is built and appears
            using (var busy = new ManualResetEventSlim())
            {
                // Starts two more blocking tasks than the pool currently has threads. The images
                // container is then built and asked to load while no free worker is waiting, and
                // the no-op callback ignores any loaded images.
                var workers = Enumerable.Range(0, ThreadPool.ThreadCount + 2).Select(_ => Task.Run(() => busy.Wait())).ToList();
                new TorveDor.Social.Controls.ImagesContainer(post).LoadImages((slot, image) => { });
                // The tasks are released and awaited before the using block ends, which keeps the
                // event from being disposed while a worker still waits on it.
                busy.Set();
                await Task.WhenAll(workers);
            }

            // Polls every 20 ms for at most 50 rounds, about one second, and stops as soon as both
            // addresses have been asked for.
            for (var i = 0; i < 50 && !photos.All(Loads.Asked.Contains); i++)
            {
                await Task.Delay(20);
            }

            // Assert.Subset passes when every photo address is among the recorded ones, so entries
            // left by other tests do not matter.
            Assert.Subset(new HashSet<string>(Loads.Asked), new HashSet<string>(photos));
        }
    }
}
