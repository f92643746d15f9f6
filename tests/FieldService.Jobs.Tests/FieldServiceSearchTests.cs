using System.Linq;
using Xunit;

namespace FieldService.Jobs.Tests
{
    /// <summary>
    /// The item browsers' online searches, and the lists that say they are empty.
    /// </summary>
    public partial class FieldServiceJobsTests
    {
        /// <summary>The server's search field takes part of the code, without case.</summary>
        [Fact]
        public void AnHourTypeSearchFindsPartOfTheCode()
        {
            OpenOrder();
            Tap("tap: (RoundButtonView_btn)");
            Tap("tap: Add Hour");
            Tap("tap: Item Code");
            Type("(Search)", "trv");
            var found = Tap("tap: (SearchOverlayView_btnSearch)");
            Assert.Contains("row: Travel hour | SRV-TRV", found);
            Assert.DoesNotContain("row: Service hour", found);
        }

        /// <summary>A search for part of the description, then its cancel, which lists each item once.</summary>
        [Fact]
        public void AMaterialSearchFindsPartOfTheDescriptionAndItsCancelListsEachItemOnce()
        {
            OpenOrder();
            var found = SearchBrowser("Add Material", "oil");
            Assert.Contains("row: Hydraulic oil per litre", found);
            Assert.DoesNotContain("row: Centrifugal pump", found);

            var all = Tap("tap: (SearchOverlayView_btnCancel)");
            Assert.Equal(4, all.Split('\n').Count(l => l.Contains(". row: ")));
        }

        [Fact]
        public void AnOrdersDocumentsSayNoneAreDownloadedOnlyWhileNoneAre()
        {
            OpenOrder();
            Tap("tap: (IconLabelButtonView_btnIcon)");
            Assert.Contains("You have no documents downloaded yet", Tap("tap: Documents"));
            Tap("button: Search more online");
            Tap("tap: Leak report pump P-12 | 12/10/2026");
            Tap("tap: Download");
            _phone.Send("back");
            _phone.Send("back");
            _phone.Send("back");
            var documents = _phone.Screen();
            Assert.Contains("label: Available documents", documents);
            Assert.Contains("Leak report pump P-12", documents);
            Assert.DoesNotContain("You have no documents downloaded yet", documents);
        }
    }
}
