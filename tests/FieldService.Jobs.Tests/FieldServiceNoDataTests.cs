using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// The history and the item browsers say when they find nothing, and only then.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        /// <summary>Searches the card's Add Hour or Add Material browser for the text.</summary>
        private string SearchBrowser(string add, string text)
        {
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: " + add);
            Type("(Search)", text);
            return Tap("tap: (SearchOverlayView_btnSearch)");
        }

        [Fact]
        public void AnOrderWithNoHistorySaysNothingFound()
        {
            OpenDune();
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Assert.Contains("label: Nothing found", Tap("tap: History"));
        }

        [Fact]
        public void AnHourTypeSearchThatFindsNothingSaysNoDataFound()
        {
            OpenOrder();
            var found = SearchBrowser("Add Hour", "zzz");
            Assert.Contains("No Data Found", found);
            Assert.DoesNotContain("row: Service hour", found);
        }

        /// <summary>A material search that finds nothing says so; its cancel lists the items without it.</summary>
        [Fact]
        public void AMaterialSearchSaysNoDataFoundOnlyWhileItFindsNothing()
        {
            OpenOrder();
            Assert.Contains("No Data Found", SearchBrowser("Add Material", "XYZ-999"));
            var all = Tap("tap: (SearchOverlayView_btnCancel)");
            Assert.Contains("row: Hydraulic oil per litre", all);
            Assert.DoesNotContain("No Data Found", all);
        }
    }
}
