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
    /// <summary>Issue 43: a comment deleted on a post's card leaves the timeline's count.</summary>
    [Collection("Phone")]
    public class TimelineCommentCountTests
    {
        private const string Jan = "00000000-0000-0000-0020-000000001001";

        private readonly ServerFixture _server;

        public TimelineCommentCountTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void ACommentDeletedOnTheCardLeavesTheTimelinesCount()
        {
            var store = Server.Program.Store;
            var id = Guid.NewGuid().ToString();
            store.Insert(store.Get("SocialPost"), new JObject
            {
                ["ID"] = id, ["Sid"] = Jan, ["Kind"] = "post", ["Type"] = 1, ["Text"] = "Bike shed repainted", ["GroupID"] = null,
                ["SharedTo"] = new JArray(), ["CreatedDate"] = DateTime.Now
            });
            foreach (var text in new[] { "Nice colour", "Who paid?" })
                store.Insert(store.Get("SocialComment"), new JObject { ["PostID"] = id, ["ParentCommentID"] = null, ["Sid"] = Jan, ["Text"] = text, ["CreatedDate"] = DateTime.Now });
            using (var phone = Phone.Start("synergy", Path.Combine(Path.GetTempPath(), "timeline-count-" + Guid.NewGuid().ToString("N"))))
            {
                phone.Log = TextWriter.Null;
                Assert.Contains("| Bike shed repainted | 2", LogIn(phone, _server.Url, "jdevries", "harbour1"));
                var card = Tap(phone, "tap: Bike shed repainted");
                var options = card.Split('\n').SkipWhile(l => !l.Contains("| Who paid?")).First(l => l.EndsWith("(SocialCommentCellView_btnOptions)"));
                phone.Send("tap " + options.Substring(0, options.IndexOf('.')).Trim());
                phone.Send("tap " + Number(string.Join("\n", phone.Screen().Split('\n').Reverse()), "tap: Delete"));
                Assert.DoesNotContain("Who paid?", Tap(phone, "button: Yes"));

                phone.Send("back");
                Assert.Contains("| Bike shed repainted | 1", phone.Screen());
            }
        }
    }
}
