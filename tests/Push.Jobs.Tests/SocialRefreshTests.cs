using System;
using System.IO;
using System.Linq;
using Device;
using Xunit;
using Jobs.Shared;
using static Jobs.Shared.PhoneSteps;

namespace Push.Jobs.Tests
{
    /// <summary>
    /// What a screen shows again after the user changed it, in Synergy as Jan de Vries
    /// from the app's start: a dismissed tip, a room's new message in the chat list, a post's comment count.
    /// </summary>
    [Collection("Phone")]
    public class SocialRefreshTests
    {
        private const string TulipPost = "00000000-0000-0000-0023-000000000002";
        private const string ChatTip = "You can start or resume a chat with your colleague via the chat button!";

        private readonly ServerFixture _server;

        public SocialRefreshTests(ServerFixture server)
        {
            _server = server;
        }

        private Phone LogIn()
        {
            var phone = Phone.Start("synergy", Path.Combine(Path.GetTempPath(), "social-refresh-" + Guid.NewGuid().ToString("N")));
            phone.Log = TextWriter.Null;
            Assert.Contains("label: Timeline", PhoneSteps.LogIn(phone, _server.Url, "jdevries", "harbour1"));
            return phone;
        }

        /// <summary>The screen once it holds the text (a reload after a save ends later than the tap), else the last one.</summary>
        private static string Until(Phone phone, string text)
        {
            var screen = phone.Screen();
            for (var wait = 0; wait < 100 && !screen.Contains(text); wait++)
            {
                System.Threading.Thread.Sleep(100);
                screen = phone.Screen();
            }
            return screen;
        }

        /// <summary>The post card's comment count: the label after the like button.</summary>
        private static int Comments(string card)
        {
            var lines = card.Split('\n');
            return int.Parse(lines[Array.FindIndex(lines, l => l.EndsWith("(PostCardCell_btnShowMore)")) + 2].Split(' ').Last());
        }

        /// <summary>"Got it!" on the employee card's chat tip keeps it away on the next employee's card.</summary>
        [Fact]
        public void TheEmployeeCardsChatTipStaysDismissed()
        {
            using (var phone = LogIn())
            {
                Tap(phone, "menu: open the menu");
                Tap(phone, "row: Employees");
                Assert.Contains(ChatTip, Tap(phone, "row: Lucas Smit"));
                Tap(phone, "tap: Got it!");
                phone.Send("back");
                var card = Tap(phone, "row: Sophie Visser");
                Assert.Contains("label: Sophie Visser", card);
                Assert.DoesNotContain(ChatTip, card);
            }
        }

        /// <summary>A message sent in a room puts that room first in the chat list, with a new time, after Back.</summary>
        [Fact]
        public void TheChatListShowsARoomsNewMessageAfterBack()
        {
            using (var phone = LogIn())
            {
                Tap(phone, "menu: open the menu");
                Tap(phone, "row: Chats");
                var room = Tap(phone, "row: Jan de Vries, Maria Bakker, Peter Jansen");
                phone.Send("type " + Number(room, "editor: (empty)") + " Moved to 15:00");
                Tap(phone, "tap: (CalvetroButton)");
                Until(phone, "row: Moved to 15:00 | ");

                phone.Send("back");
                var first = Until(phone, "row: Jan de Vries, Sophie Visser").Split('\n').SkipWhile(l => !l.EndsWith("label: Chats")).Skip(1).First();
                Assert.Contains("row: Jan de Vries, Maria Bakker, Peter Jansen | ", first);
                Assert.DoesNotContain("12/10/2026 14:00", first);
            }
        }

        /// <summary>A comment added on a post's card, and one deleted there, change the card's count.</summary>
        [Fact]
        public void APostCardsCommentCountFollowsItsComments()
        {
            using (var phone = LogIn())
            {
                phone.Send("push type=post postid=" + TulipPost);
                var card = phone.Screen();
                var count = Comments(card);
                phone.Send("type " + Number(card, "editor: (empty)") + " Shall we celebrate?");
                Tap(phone, "(PostCardView_btnPostComment)");
                card = Until(phone, "Shall we celebrate?");
                Assert.Equal(count + 1, Comments(Until(phone, ". label: " + (count + 1))));

                phone.Send("tap " + Number(string.Join("\n", card.Split('\n').SkipWhile(l => !l.EndsWith("Shall we celebrate?"))), "(SocialCommentCellView_btnOptions)"));
                phone.Send("tap " + Number(string.Join("\n", phone.Screen().Split('\n').Reverse()), "tap: Delete"));
                Tap(phone, "button: Yes");
                Assert.Equal(count, Comments(Until(phone, ". label: " + count)));
            }
        }
    }
}
