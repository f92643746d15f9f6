using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>The problem and solution page (issue 46): the notes are the chosen problem's and solution's own.</summary>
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
            Assert.Contains("label: Unusual noise during operation", page);
            Assert.DoesNotContain("editor:", page);
        }
    }
}
