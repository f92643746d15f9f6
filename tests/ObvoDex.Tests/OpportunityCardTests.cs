/*
 * Drives one shared phone from the class fixture through the opportunities menu. Each test opens a
 * card by its caption, reads the screen text that Tap returns and asserts on its lines. The
 * constructor runs before every test, because xUnit builds the class anew each time, so each test
 * starts from Menu's Opportunities list wherever the previous test left the phone. Exact finds
 * element numbers by a whole-line pattern wherever a partial match could pick the wrong line.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Device;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace ObvoDex.Tests
{
    /// <summary>The opportunity card's header, its edit screen's answer to an emptied field and its History; the sales forecast card's header (Edit and Lost: ObvoDexEditTests, ObvoDexLostTests).</summary>
    [Collection("IoC")]
    public class OpportunityCardTests : IClassFixture<CrmPhone>
    {
        /// <summary>
        /// Taken from the fixture, so every test in the class works on the same phone and the state
        /// the last test left on it.
        /// </summary>
        private readonly Phone _phone;

        public OpportunityCardTests(CrmPhone phone)
        {
            _phone = phone.Phone;
            Menu(_phone, "Opportunities");
        }

        /// <summary>The numbers of the elements that read exactly so.</summary>
        private static int[] Exact(string screen, string element) =>
            Regex.Matches(screen, @"^\s*(\d+)\. " + element + "$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        [Fact]
        public void TheCardShowsItsHeader()
        {
            var card = Tap(_phone, "Solar inverter service");
            Assert.Contains("label: QUALIFICATION", card);
            Assert.Contains("label: Open", card);
            Assert.Contains("label: Follow up date", card);
            Assert.Contains("label: Close date", card);
            // Tapping the owner row must open the employee card, recognised by its view name in
            // the screen text.
            Assert.Contains("EmployeeCardView", Tap(_phone, "Maria Bakker | Owner"));
        }

        /// <summary>An emptied description is refused by the server, a cleared amount by the save itself: the edit screen answers both and stays open.</summary>
        [Fact]
        public void AnEmptiedRequiredFieldIsAnsweredOnTheEditScreen()
        {
            Tap(_phone, "Solar inverter service");
            // This captured screen is read again below for the entry numbers, so those numbers
            // must still hold after the description has been emptied and retyped.
            var edit = Tap(_phone, "OpportunityCardView_btnEdit");
            var description = Number(edit, "\"Solar inverter service\"");
            // A type command with no text after the element number leaves the description empty,
            // which the server then refuses on save.
            _phone.Send("type " + description);
            Assert.Contains("label: The field 'Description' is mandatory.", Tap(_phone, "IconLabelButtonView_btnIcon"));
            Tap(_phone, "Ok");

            // The description is restored so that the second save fails on the cleared amounts
            // alone.
            _phone.Send("type " + description + " Solar inverter service");
            // The pattern is spliced into Exact's regex unescaped, so \d+ matches every entry
            // whose value is digits only; a line such as 9. entry: "5000" yields 9, and each such
            // entry is then cleared.
            foreach (var part in Exact(edit, @"entry: ""\d+"""))
            {
                _phone.Send("type " + part);
            }

            // This save is refused by the app itself with an error page; its Ok returns to the
            // still-open edit screen, and Cancel then discards the edits.
            Assert.Contains("# Error", Tap(_phone, "IconLabelButtonView_btnIcon"));
            Assert.Contains("label: Edit Opportunity", Tap(_phone, "Ok"));
            Tap(_phone, "Cancel");
        }

        [Fact]
        public void HistoryListsTheOpportunitysHistoryRows()
        {
            Tap(_phone, "Solar inverter service");
            Tap(_phone, "OpportunityCardView_btnOptions");
            var history = Tap(_phone, "Opportunity History");
            Assert.Contains("row: 1 | Sales opportunity | Processed", history);
            Assert.Contains("label: Solar inverter service - lead", Tap(_phone, "Sales opportunity"));
        }

        [Fact]
        public void TheSalesForecastCardShowsItsHeader()
        {
            var card = Tap(_phone, "Maintenance contract 2027");
            Assert.Contains("label: PROPOSAL", card);
            Assert.Contains("label: open", card);
            Assert.Contains("label: Follow up date", card);
            Assert.Contains("label: EUR 24000.00", card);
            Assert.Contains("tap: Maria Bakker | Owner", card);
            Assert.Contains("tap: Bright Marine BV | Account", card);
            Assert.Contains("label: Purchasing manager", Tap(_phone, "Anna Groot | Contact"));
        }
    }
}
