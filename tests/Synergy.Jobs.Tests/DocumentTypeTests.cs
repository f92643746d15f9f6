using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xunit;
using static Synergy.Jobs.Tests.SynergyJobsTests;

namespace Synergy.Jobs.Tests
{
    /// <summary>
    /// A note made in Notes is a note in Documents, the new-document types are told apart,
    /// and a document's typed body shows on its page as the HTML it is.
    /// </summary>
    [Collection("Phone")]
    public class DocumentTypeTests
    {
        private readonly SynergyFixture _fixture;

        public DocumentTypeTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>The new note is listed in Documents with its type, and its row opens the note editor.</summary>
        [Fact]
        public void ANoteMadeInNotesIsANoteInDocuments()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Notes"))
            {
                phone.Send("type " + Number(Tap(phone, "tap: (RoundButtonView_btn)"), "editor: (empty)") + " Call Polder Energy about the inverter contract");
                Tap(phone, "tap: Save");
                Tap(phone, "menu: open the menu");
                Tap(phone, "row: Documents");
                Assert.Contains("editor: \"Call Polder Energy about the inverter contract\"", Tap(phone, "tap: Call Polder Energy about the inverter contract | Note"));
            }
        }

        [Fact]
        public void TheNewDocumentTypesHaveADescriptionEach()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Documents"))
            {
                var rows = Tap(phone, "tap: (RoundButtonView_btn)").Split('\n').Where(l => l.Contains(". row: ")).Select(l => l.Substring(l.IndexOf(". row: "))).ToList();
                Assert.Contains(". row: Note", rows);
                Assert.Equal(rows.Count, rows.Distinct().Count());
            }
        }

        /// <summary>The Body tab's page holds the typed body as HTML; a plain-text body is encoded.</summary>
        [Fact]
        public void ATypedBodyIsServedAsHtml()
        {
            using (var phone = _fixture.Open("jdevries", "harbour1", "Documents"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                phone.Send("type " + Number(Tap(phone, "row: Memo"), "editor: (empty)") + " Leak found at the flange");
                phone.Send("type " + Number(Tap(phone, "tap: Info"), "entry: (empty)") + " Leak at the Dune flange");
                Tap(phone, "tap: Save");
                Tap(phone, "tap: Leak at the Dune flange | Memo");
                var page = Tap(phone, "tap: Body").Split('\n').Single(l => l.Contains(". web: "));
                var url = page.Substring(page.IndexOf(". web: ") + 7).Trim();
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("jdevries:harbour1")));
                    Assert.Contains("<p>Leak found at the flange</p>", client.GetStringAsync(url).Result);
                    Assert.Contains("<p>Discussed the warehouse expansion; follow up in January.</p>", client.GetStringAsync(url.Substring(0, url.IndexOf("DocumentID=") + 11) + "00000000-0000-0000-0006-000000000002").Result);
                }
            }
        }
    }
}
