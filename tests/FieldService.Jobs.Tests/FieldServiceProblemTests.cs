using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>The problem and solution page: the codes and notes are the chosen problem's and solution's own.</summary>
    public partial class FieldServiceJobsTests
    {
        [Fact]
        public void AChosenProblemsNoteShowsAsTextNothingTypesInto()
        {
            OpenDune();
            Tap("tap: MAINT | Maintenance");
            Tap("button: ChangeProblem");
            Tap("row: Noise | NOISE");
            Tap("button: ChangeSolution");
            var page = Tap("row: Replace bearing | BEAR");
            Assert.Contains("label: NOISE - Noise", page);
            Assert.Contains("label: Unusual noise during operation", page);
            Assert.DoesNotContain("editor:", page);
            Assert.DoesNotContain("entry:", page);
        }

        /// <summary>A material line's item is the one its browser picked.</summary>
        [Fact]
        public void AMaterialLinesItemShowsAsTextItsBrowserChanges()
        {
            OpenOrder();
            Tap("row: Mechanical seal 12 mm | SEAL-12 | 1 pcs");
            Tap("button: ChangeItem");
            var line = Tap("row: Oil filter cartridge | Code: | FLT-01");
            Assert.Contains("| FLT-01 - Oil filter cartridge |", line);
            Assert.DoesNotContain("entry: \"FLT-01", line);
        }

        /// <summary>A solution whose save the server never got is not taken as saved: back asks first, and the page opens again without it.</summary>
        [Fact]
        public void ASolutionThatFailedToSaveIsNotTakenAsSaved()
        {
            OpenDune();
            Tap("tap: MAINT | Maintenance");
            Tap("button: ChangeSolution");
            Tap("row: Maintenance done | DONE");
            _server.StopAsync().GetAwaiter().GetResult();
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Tap("button: Ok");
            _phone.Send("back");
            Assert.Contains("Are you sure you want to cancel?", _phone.Screen());
            Tap("button: Yes");
            Assert.DoesNotContain("DONE - Maintenance done", Tap("tap: MAINT | Maintenance"));
        }
    }
}
