using System;
using System.IO;
using System.Linq;
using Device;
using Newtonsoft.Json.Linq;
using Xunit;
using Jobs.Shared;
using static Jobs.Shared.PhoneSteps;

namespace Push.Jobs.Tests
{
    /// <summary>
    /// The timeline's and the chat's jobs, tried in Synergy as Jan de Vries from the app's
    /// start: each test's posts are its own, so the seed stays as the other tests read it.
    /// </summary>
    [Collection("Phone")]
    public class SocialFaultsTests
    {
        private const string Jan = "00000000-0000-0000-0020-000000001001", Maria = "00000000-0000-0000-0020-000000001002";

        private readonly ServerFixture _server;

        public SocialFaultsTests(ServerFixture server)
        {
            _server = server;
        }

        private Phone LogIn(string folder = null)
        {
            var phone = Phone.Start("synergy", folder ?? Path.Combine(Path.GetTempPath(), "social-faults-" + Guid.NewGuid().ToString("N")));
            phone.Log = TextWriter.Null;
            Assert.Contains("label: Timeline", PhoneSteps.LogIn(phone, _server.Url, "jdevries", "harbour1"));
            return phone;
        }

        /// <summary>A public post of the writer's, newest of all, with comments by the given writers.</summary>
        private static string Post(string writer, string text, params string[] commenters)
        {
            var store = Server.Program.Store;
            var id = Guid.NewGuid().ToString();
            store.Insert(store.Get("SocialPost"), new JObject
            {
                ["ID"] = id, ["Sid"] = writer, ["Kind"] = "post", ["Type"] = 1, ["Text"] = text, ["GroupID"] = null,
                ["SharedTo"] = new JArray(), ["CreatedDate"] = DateTime.Now
            });
            for (var i = 0; i < commenters.Length; i++)
                store.Insert(store.Get("SocialComment"), new JObject
                {
                    ["PostID"] = id, ["ParentCommentID"] = null, ["Sid"] = commenters[i], ["Text"] = text + " comment " + (i + 1),
                    ["CreatedDate"] = new DateTime(2026, 12, 1, 9, i, 0)
                });
            return id;
        }

        /// <summary>The number of the first element ending with the text that follows the line holding another.</summary>
        private static int After(string screen, string line, string element)
        {
            var lines = screen.Split('\n').Select(l => l.TrimEnd()).SkipWhile(l => !l.Contains(line));
            return Number(string.Join("\n", lines), element);
        }

        /// <summary>A sheet's button: its last element of that name is the one that acts.</summary>
        private static string Choose(Phone phone, string button)
        {
            var screen = phone.Screen();
            phone.Send("tap " + Number(string.Join("\n", screen.Split('\n').Reverse()), button));
            return Tap(phone, "button: Yes");
        }

        /// <summary>A news post's poll is tapped on the timeline: its card opens, where the vote is cast.</summary>
        [Fact]
        public void ANewsPollOnTheTimelineOpensItsCard()
        {
            using (var phone = LogIn())
            {
                var card = Tap(phone, "tap: Vote");
                Assert.Contains("label: Which snacks?", card);
                Assert.Contains("tap: Cheese", card);
            }
        }

        /// <summary>A comment and a post that the writer deletes leave the card and the timeline, with no error.</summary>
        [Fact]
        public void ACommentAndAPostDeletedLeaveTheirLists()
        {
            var id = Post(Jan, "Parking closed on Friday", Jan);
            using (var phone = LogIn())
            {
                var card = Send(phone, "push type=post postid=" + id);
                phone.Send("tap " + After(card, "Parking closed on Friday comment 1", "(SocialCommentCellView_btnOptions)"));
                card = Choose(phone, "tap: Delete");
                Assert.DoesNotContain("Error", card);
                Assert.DoesNotContain("Parking closed on Friday comment 1", card);

                Tap(phone, "(PostCardCell_btnOptions)");
                var timeline = Choose(phone, "tap: Delete");
                Assert.Contains("label: Timeline", timeline);
                Assert.DoesNotContain("Parking closed on Friday", timeline);
                Assert.DoesNotContain(Server.Program.Store.Get("SocialPost").Rows, post => (string)post["ID"] == id);
            }
        }

        /// <summary>A comment deleted on a post's card leaves the timeline's count.</summary>
        [Fact]
        public void ACommentDeletedOnTheCardLeavesTheTimelinesCount()
        {
            Post(Jan, "Bike shed repainted", Jan, Jan);
            using (var phone = LogIn())
            {
                Assert.Contains("| Bike shed repainted | 2", phone.Screen());
                var card = Tap(phone, "tap: Bike shed repainted");
                phone.Send("tap " + After(card, "Bike shed repainted comment 2", "(SocialCommentCellView_btnOptions)"));
                Assert.DoesNotContain("Bike shed repainted comment 2", Choose(phone, "tap: Delete"));

                phone.Send("back");
                Assert.Contains("| Bike shed repainted | 1", phone.Screen());
            }
        }

        /// <summary>A post hidden on the timeline or on its card leaves the timeline (the card closes).</summary>
        [Fact]
        public void AHiddenPostLeavesTheTimeline()
        {
            Post(Maria, "Who has the van keys?");
            Post(Maria, "Lunch is on the house");
            using (var phone = LogIn())
            {
                phone.Send("tap " + After(phone.Screen(), "Who has the van keys?", "(TimeLineCellView_btnOptions)"));
                var timeline = Choose(phone, "tap: Hide");
                Assert.DoesNotContain("Who has the van keys?", timeline);

                Tap(phone, "tap: Lunch is on the house");
                Tap(phone, "(PostCardCell_btnOptions)");
                timeline = Choose(phone, "tap: Hide");
                Assert.Contains("label: Timeline", timeline);
                Assert.DoesNotContain("Lunch is on the house", timeline);
            }
        }

        /// <summary>
        /// The timeline counts all of a post's comments and shows their dates as the server writes
        /// them; a reply to one is listed on its reply card and shown as a reply on the post's card.
        /// </summary>
        [Fact]
        public void AReplyToACommentIsShownAsOne()
        {
            var id = Post(Maria, "Fleet day planned", Maria, Maria, Maria);
            using (var phone = LogIn())
            {
                Assert.Contains("| Fleet day planned | 3", phone.Screen());
                var card = Send(phone, "push type=post postid=" + id);
                Assert.Contains("row: Maria Bakker | 1 Dec 2026 09:02 | Fleet day planned comment 3", card);

                var reply = Tap(phone, "tap: " + "(SocialCommentCellView_btnReply2)");
                phone.Send("type " + Number(reply, "editor: (empty)") + " Count me in");
                Assert.Contains("| Count me in", Tap(phone, "(PostCardView_btnPostComment)"));
                Assert.Contains("row: In reply to Maria Bakker | Jan de Vries | ", Send(phone, "back"));
            }
        }

        /// <summary>
        /// A file shared as an update shows on the timeline once posted and carries the file; a
        /// reshared post carries the post; a post linked to a project shows the project.
        /// </summary>
        [Fact]
        public void ASharedFileAndAResharedPostCarryWhatTheyHold()
        {
            using (var phone = LogIn())
            {
                Assert.Contains("| Warehouse expansion Dune | Sophie Visser", phone.Screen());
                var path = Path.Combine(Path.GetTempPath(), "social-faults-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(path, "Minutes of the board meeting");
                phone.Send("share " + path);
                var popup = Tap(phone, "row: Share an update");
                phone.Send("type " + Number(popup, "editor: (Share an update)") + " Board minutes");
                Tap(phone, "tap: Next");
                Tap(phone, "row: Management");
                var timeline = Tap(phone, "tap: Post | (1)");
                Assert.Contains("label: Timeline", timeline);
                Assert.Contains("tap: " + Path.GetFileName(path), Tap(phone, "tap: Board minutes"));

                timeline = Send(phone, "back");
                phone.Send("tap " + After(timeline, "Board meeting moved to Tuesday.", "(TimeLineCellView_btnReshare)"));
                phone.Send("type " + Number(phone.Screen(), "editor: (Share an update)") + " Note the new day");
                Tap(phone, "tap: Next");
                Tap(phone, "row: Management");
                Assert.Contains("| Note the new day | Jan de Vries | 11 Dec 2026 11:00 | Board meeting moved to Tuesday.", Tap(phone, "tap: Post | (1)"));
            }
        }

        /// <summary>A person, a project and a photo added to a chat are sent and shown in the room.</summary>
        [Fact]
        public void APersonAProjectAndAPhotoAddedToAChatShowInTheRoom()
        {
            var folder = Path.Combine(Path.GetTempPath(), "social-faults-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "media"));
            File.WriteAllBytes(Path.Combine(folder, "media", "site.png"), Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGP4z8AARwzEcQCukw/x0F8jngAAAABJRU5ErkJggg=="));
            using (var phone = LogIn(folder))
            {
                Tap(phone, "menu: open the menu");
                Tap(phone, "row: Chats");
                Tap(phone, "row: Jan de Vries, Sophie Visser");

                Tap(phone, "tap: (ClickableContainer)");
                Tap(phone, "row: Employee");
                Assert.Contains("row: Maria Bakker | Sales manager | ", Tap(phone, "row: Maria Bakker | Sales manager"));

                Tap(phone, "tap: (ClickableContainer)");
                Tap(phone, "row: Project");
                Assert.Contains("row: Pump replacement Bright Marine | Peter Jansen | ", Tap(phone, "row: Pump replacement Bright Marine"));

                Tap(phone, "tap: (ClickableContainer)");
                Tap(phone, "tap: Camera");
                Tap(phone, "tap: Camera");
                var photo = Tap(phone, "button: Small");
                phone.Send("type " + Number(photo, "editor: (Add a comment (optional))") + " The new pump");
                Assert.Contains("row: The new pump | ", Tap(phone, "tap: Save"));
                Assert.Contains(Server.Program.Store.Get("ChatMessage").Rows, m => (string)m["Text"] == "The new pump" && m["AttachedObject"] is JObject);
            }
        }

        private static string Send(Phone phone, string command)
        {
            phone.Send(command);
            return phone.Screen();
        }
    }
}
