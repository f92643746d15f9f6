using System.IO;
using System.Linq;
using Device;
using Xunit;
using static Synergy.Jobs.Tests.SynergyJobsTests;

namespace Synergy.Jobs.Tests
{
    /// <summary>A note's text typed into its editor, as Jan de Vries against the server (issue 37).</summary>
    [Collection("Phone")]
    public class NoteTextTests
    {
        private readonly SynergyFixture _fixture;

        public NoteTextTests(SynergyFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>A new note saves the typed text, and its subject is the text's first line.</summary>
        [Fact]
        public void ANewNotesTypedTextIsSavedUnderItsFirstLine()
        {
            using (var phone = Phone.Start("synergy", _fixture.LoggedIn("jdevries", "harbour1")))
            {
                phone.Log = TextWriter.Null;
                Tap(phone, "menu: open the menu");
                Tap(phone, "row: Notes");
                phone.Send("type " + Number(Tap(phone, "tap: (RoundButtonView_btn)"), "editor: (empty)") + " Pump check at Tulip Foods\nSeals ordered");
                Assert.Contains("row: Pump check at Tulip Foods", Tap(phone, "tap: Save"));
                var note = Server.Program.Store.Get("Document").Rows.Single(r => (string)r["Subject"] == "Pump check at Tulip Foods");
                Assert.Equal("<p>Pump check at Tulip Foods</p><p>Seals ordered</p>", (string)note["Body"]);
            }
        }
    }
}
