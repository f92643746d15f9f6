using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Device;
using Firebase.Messaging;
using WindowsAzure.Messaging.NotificationHubs;
using Xunit;
using Jobs.Shared;
using static Jobs.Shared.PhoneSteps;

namespace Push.Jobs.Tests
{
    /// <summary>The apps run one at a time: each keeps its application and container in statics.</summary>
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// The jobs that reach an app from outside its screens, run on the phone against the server: a
    /// tapped notification (the intent extras that the head hands to the push handlers), a message
    /// that arrives while the app is in front (the notification centre), and a file shared into the app.
    /// </summary>
    [Collection("Phone")]
    public class PushJobsTests
    {
        private const string LeaveRequest = "00000000-0000-0000-0008-000000000001";

        private static readonly Dictionary<string, string> RequestMessage = new Dictionary<string, string>
        {
            ["type"] = "request", ["id"] = LeaveRequest, ["requesttype"] = "1", ["msg"] = "Maria Bakker asks for leave",
        };

        private readonly ServerFixture _server;

        public PushJobsTests(ServerFixture server)
        {
            _server = server;
        }

        private static string Send(Phone phone, string command)
        {
            phone.Send(command);
            return phone.Screen();
        }

        private Phone LogIn(string app)
        {
            var phone = Phone.Start(app, Path.Combine(Path.GetTempPath(), "push-jobs-" + Guid.NewGuid().ToString("N")));
            phone.Log = TextWriter.Null;
            Assert.Contains("menu: open the menu", PhoneSteps.LogIn(phone, _server.Url, "jdevries", "harbour1"));
            return phone;
        }

        private static string Shared()
        {
            var path = Path.Combine(Path.GetTempPath(), "push-jobs-receipt-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "Taxi to Tulip Foods, EUR 23.50");
            return path;
        }

        /// <summary>
        /// The push carries the request's id as the handler's key: the card opens once the loader
        /// has fetched the request (it used to open empty and throw).
        /// </summary>
        [Theory]
        [InlineData("synergy")]
        [InlineData("obvodex")]
        [InlineData("selfservice")]
        public void ARequestPushOpensThatRequest(string app)
        {
            using (var phone = LogIn(app))
            {
                var card = Send(phone, "push type=request id=" + LeaveRequest);
                Assert.Contains("label: Christmas holiday", card);
                Assert.Contains("row: Requested by | Maria Bakker", card);
            }
        }

        [Fact]
        public void APushTappedWhileTheAppIsClosedOpensItsTargetAfterTheStart()
        {
            using (var phone = LogIn("synergy"))
            {
                phone.Send("quit");
                Assert.Contains("label: Christmas holiday", Send(phone, "push type=request id=" + LeaveRequest));
            }
        }

        [Fact]
        public void ASocialPushOpensThePost()
        {
            using (var phone = LogIn("selfservice"))
            {
                var post = Send(phone, "push type=post postid=00000000-0000-0000-0023-000000000002");
                Assert.Contains("label: Maria Bakker's post", post);
                Assert.Contains("Well done Maria!", post);
            }
        }

        /// <summary>Typing into "Add a reply" focuses the box, which shows the send button; the reply lands under the post.</summary>
        [Fact]
        public void AReplyTypedOnAPostIsSentAndShownUnderIt()
        {
            using (var phone = LogIn("selfservice"))
            {
                var post = Send(phone, "push type=post postid=00000000-0000-0000-0023-000000000002");
                phone.Send("type " + Number(post, "editor: (empty)") + " Congratulations from me too");
                Assert.Contains("row: Jan de Vries | ", Tap(phone, "(PostCardView_btnPostComment)").Split('\n').Single(l => l.EndsWith("Congratulations from me too")));
            }
        }

        /// <summary>The like count on a post's card follows the user's taps: unlike, then like again.</summary>
        [Fact]
        public void ALikeOnAPostIsTakenAndGivenBack()
        {
            using (var phone = LogIn("synergy"))
            {
                var post = Send(phone, "push type=post postid=00000000-0000-0000-0023-000000000002");
                var like = " " + (Number(post, "(PostCardCell_btnShowMore)") + 1) + ". ";
                Assert.Contains(like + "tap: 2", post);
                phone.Send("tap " + like.Trim(' ', '.'));
                Assert.Contains(like + "tap: 1", phone.Screen());
                phone.Send("tap " + like.Trim(' ', '.'));
                Assert.Contains(like + "tap: 2", phone.Screen());
            }
        }

        /// <summary>A post's poll shows its answers; a vote reaches the server and the count takes it.</summary>
        [Fact]
        public void AVoteOnAPostsPollIsCounted()
        {
            using (var phone = LogIn("selfservice"))
            {
                var post = Send(phone, "push type=post postid=00000000-0000-0000-0023-000000000001");
                Assert.Contains("label: Which snacks?", post);
                Tap(phone, "tap: Cheese");
                var voted = Tap(phone, "tap: Vote");
                Assert.Contains("label: 2 Votes", voted);
                Assert.DoesNotContain("tap: Vote", voted);
            }
        }

        [Fact]
        public void AChatPushOpensTheChat()
        {
            using (var phone = LogIn("synergy"))
            {
                var chat = Send(phone, "push type=chat postid=00000000-0000-0000-0027-000000000003");
                Assert.Contains("Chat With Jan de Vries, Maria Bakker, Peter Jansen", chat);
                Assert.Contains("row: Fine by me. | Maria Bakker", chat);
            }
        }

        private sealed class HubMessage : INotificationMessage
        {
            public IDictionary<string, string> Data { get; } = new Dictionary<string, string>(RequestMessage);
        }

        /// <summary>
        /// A message that arrives while the app is in front shows a bar and is kept: the menu's
        /// bell counts it, the notification centre lists it, and its row opens the request.
        /// Synergy hears its hub's listener, SelfService and ObvoDex their Firebase services.
        /// </summary>
        [Theory]
        [InlineData("synergy")]
        [InlineData("selfservice")]
        [InlineData("obvodex")]
        public void TheNotificationCentreListsWhatArrivedInTheForeground(string app)
        {
            using (var phone = LogIn(app))
            {
                if (app == "synergy")
                {
                    NotificationHub.Listener.OnPushNotificationReceived(Android.App.Application.Context, new HubMessage());
                }
                else
                {
                    var service = app == "selfservice" ? (FirebaseMessagingService)new Calvetro.SelfService.Droid.FirebaseNotificationService() : new ObvoDex.Droid.FirebaseNotificationService();
                    service.OnMessageReceived(new RemoteMessage(new Dictionary<string, string>(RequestMessage)));
                }

                phone.WaitForIdle();
                Assert.Contains("tap: Maria Bakker asks for leave | New Request", phone.Screen());

                Tap(phone, "menu: open the menu");
                var centre = Tap(phone, "tap: 1");
                Assert.Contains("label: Notifications", centre);
                Assert.Contains("Maria Bakker asks for leave | New Request", centre);
                Assert.Contains("label: Christmas holiday", Tap(phone, "row: Maria Bakker asks for leave | New Request"));
            }
        }

        /// <summary>
        /// A message that arrives while the app is away becomes a system notification whose intent
        /// carries the message; tapping it brings the app back on the request.
        /// </summary>
        [Fact]
        public void AMessageThatArrivesInTheBackgroundIsANotificationThatOpensTheRequest()
        {
            using (var phone = LogIn("synergy"))
            {
                phone.Send("pause");
                NotificationHub.Listener.OnPushNotificationReceived(Android.App.Application.Context, new HubMessage());
                phone.WaitForIdle();

                var manager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
                var notification = Assert.Single(manager.ActiveNotifications.Values, n => n.ContentText == "Maria Bakker asks for leave");

                notification.ContentIntent.Send();
                phone.WaitForIdle();
                Assert.Contains("label: Christmas holiday", phone.Screen());
            }
        }

        [Fact]
        public void AFileSharedIntoTheAppIsOfferedToItsHandlersAndANewRequestCarriesIt()
        {
            using (var phone = LogIn("synergy"))
            {
                var path = Shared();
                var openIn = Send(phone, "share " + path);
                Assert.Contains("label: " + Path.GetFileName(path), openIn);
                Assert.Contains("row: Create an expense claim", openIn);
                Assert.Contains("row: Share an update", openIn);

                var types = Tap(phone, "row: Create a request");
                Assert.Contains("label: Create a request", types);
                Assert.Contains("tap: 1 Attachments", Tap(phone, "row: Expense claim | 3"));
            }
        }

        /// <summary>The new claim carries the shared file (the server's expense claim form offers attachments).</summary>
        [Fact]
        public void AFileSharedIntoExpensesBecomesANewClaimWithItAttached()
        {
            using (var phone = LogIn("expenses"))
            {
                phone.Send("share " + Shared());
                var claim = Tap(phone, "row: Create an expense claim");
                Assert.Contains("tap: Save", claim);
                Assert.Contains("tap: 1 Attachments", claim);
            }
        }

        /// <summary>Posting from the popup closes it (on a phone it goes back) and the post reaches the server.</summary>
        [Fact]
        public void AFileSharedAsAnUpdateIsPosted()
        {
            using (var phone = LogIn("synergy"))
            {
                phone.Send("share " + Shared());
                var popup = Tap(phone, "row: Share an update");
                phone.Send("type " + Number(popup, "editor: (Share an update)") + " Receipt from the Tulip Foods visit");
                Tap(phone, "tap: Next");
                Tap(phone, "row: Management");
                var after = Tap(phone, "tap: Post | (1)");

                Assert.DoesNotContain("popup", after);
                Assert.Contains(Server.Program.Store.Get("SocialPost").Rows, post => (string)post["Text"] == "Receipt from the Tulip Foods visit");
            }
        }
    }
}
