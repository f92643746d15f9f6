using System;
using System.IO;
using System.Linq;
using Device;
using Newtonsoft.Json.Linq;
using Xunit;
using static Jobs.Shared.PhoneSteps;

namespace Synergy.Actions.Tests
{
    /// <summary>Documents, notes, contacts and employees in Synergy, as Jan de Vries against the server.</summary>
    [Collection("Phone")]
    public class DocumentContactFaultsTests
    {
        private readonly ServerFixture _fixture;

        public DocumentContactFaultsTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        private Phone Open(string caption)
        {
            var phone = Phone.Start("synergy", _fixture.LoggedIn());
            phone.Log = TextWriter.Null;
            Tap(phone, "menu: open the menu");
            Tap(phone, "row: " + caption);
            return phone;
        }

        private static JObject[] Rows(string set, string field, string value) =>
            Server.Program.Store.Get(set).Rows.Where(r => (string)r[field] == value).ToArray();

        /// <summary>What the app hands to other apps (the launcher) while the action runs.</summary>
        private static string Launched(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>The card's Attachments tab lists the file by name, and a tap opens it.</summary>
        [Fact]
        public void AnAttachmentOnTheCardOpens()
        {
            using (var phone = Open("Documents"))
            {
                Tap(phone, "tap: Service slip job 7001 | Service slip");
                Tap(phone, "tap: Attachments | 1");
                Assert.Contains("launcher: file:", Launched(() => Tap(phone, "row: Service_slip_job_7001.txt")));
            }
        }

        /// <summary>The list's attachment flyout opens a file that the server holds (it used to take it for a link).</summary>
        [Fact]
        public void AnAttachmentFromTheListsFlyoutOpens()
        {
            using (var phone = Open("Documents"))
            {
                phone.Send("tap " + (Number(phone.Screen(), "tap: Pump P-12 maintenance manual | Memo") + 1));
                var opened = Launched(() => Tap(phone, "row: PMP-100_manual.txt"));
                Assert.DoesNotContain("Invalid URI", phone.Screen());
                Assert.Contains("launcher: file:", opened);
                Tap(phone, "tap: (FlyoutContainerView_btnCancel)");
            }
        }

        /// <summary>A document is edited (its type is not versioned), and the card shows the new subject.</summary>
        [Fact]
        public void AnEditedSubjectShowsOnTheCard()
        {
            using (var phone = Open("Documents"))
            {
                Tap(phone, "tap: Welcome letter Tulip Foods | Letter");
                // The edit button stands just before the subject.
                phone.Send("tap " + (Number(phone.Screen(), "label: Welcome letter Tulip Foods") - 1));
                Tap(phone, "tap: Info");
                phone.Send("type " + Number(phone.Screen(), "entry: \"Welcome letter Tulip Foods\"") + " Welcome to Harbour Tools");
                Assert.Contains("label: Welcome to Harbour Tools", Tap(phone, "tap: Save"));
                Assert.Single(Rows("Document", "Subject", "Welcome to Harbour Tools"));
            }
        }

        /// <summary>A document made on an account's Documents tab belongs to the account, and the documents list shows it first with its type.</summary>
        [Fact]
        public void ANewDocumentOfAnAccountIsInItsTabAndHeadsTheList()
        {
            using (var phone = Open("Accounts"))
            {
                Tap(phone, "row: Polder Energy");
                Tap(phone, "tap: Documents");
                Tap(phone, "tap: (RoundButtonView_btn)");
                Tap(phone, "row: Letter");
                Tap(phone, "tap: Info");
                SynergyActionsTests.Type(phone, "entry: (empty)", "Brochure solar service");
                Assert.Contains("row: Brochure solar service | Letter", Tap(phone, "tap: Save"));
                Assert.Equal("00000000-0000-0000-0001-000000000003", (string)Rows("Document", "Subject", "Brochure solar service").Single()["AssociateID"]);
            }
            using (var phone = Open("Documents"))
            {
                var rows = phone.Screen().Split('\n').Where(l => l.Contains(" row: ")).ToList();
                Assert.EndsWith("row: Brochure solar service | Letter", rows[0]);
            }
        }

        /// <summary>Saving a note that stands updates it (it used to add a second with the same id) and dates it now.</summary>
        [Fact]
        public void ASavedNoteStaysOneNote()
        {
            using (var phone = Open("Notes"))
            {
                Tap(phone, "tap: Board meeting prep | Note");
                var list = Tap(phone, "tap: Save");
                var note = Assert.Single(Rows("Document", "ID", "00000000-0000-0000-0006-000000000051"));
                Assert.True((DateTime)note["ModifiedDate"] > DateTime.Now.AddMinutes(-10));
                Assert.Single(list.Split('\n'), l => l.Contains("row: " + (string)note["Subject"]));
            }
        }

        /// <summary>A contact's edit form shows its e-mail, its title item's text, and saving updates the contact under its full name.</summary>
        [Fact]
        public void AnEditedContactIsUpdated()
        {
            using (var phone = Open("Contacts"))
            {
                Tap(phone, "row: Bram van Dijk");
                var form = Tap(phone, "tap: Edit");
                Assert.DoesNotContain("TitleListItem", form);
                Assert.Contains("entry: \"bram@bright.example\"", form);
                phone.Send("type " + Number(form, "entry: \"Dijk\"") + " Dijkstra");
                Tap(phone, "tap: Save");
                var contact = Assert.Single(Rows("ContactPerson", "ContactID", "00000000-0000-0000-0002-000000000002"));
                Assert.Equal(("Bram van Dijkstra", "bram@bright.example"), ((string)contact["FullName"], (string)contact["EmailAddress"]));
            }
        }

        /// <summary>A new contact is listed by its name, and the account's tab keeps its other contacts.</summary>
        [Fact]
        public void ANewContactIsNamedAndTheAccountKeepsItsContacts()
        {
            using (var phone = Open("Contacts"))
            {
                Tap(phone, "tap: (RoundButtonView_btn)");
                phone.Send("type " + (Number(phone.Screen(), "label: First Name") + 1) + " Ivo");
                phone.Send("type " + (Number(phone.Screen(), "label: Last Name") + 1) + " Jansma");
                Tap(phone, "button: (EditableFieldView_btnValue)");
                Tap(phone, "row: Kestrel Systems GmbH");
                Assert.Contains("row: Ivo Jansma", Tap(phone, "tap: Save"));
            }
            using (var phone = Open("Accounts"))
            {
                Tap(phone, "row: Kestrel Systems GmbH");
                var contacts = Tap(phone, "tap: Contacts");
                Assert.Contains("row: Eva Koch", contacts);
                Assert.Contains("row: Ivo Jansma", contacts);
            }
        }

        /// <summary>The employee search lists only the names that hold the text.</summary>
        [Fact]
        public void EmployeeSearchFilters()
        {
            using (var phone = Open("Employees"))
            {
                Tap(phone, "tap: (IconLabelButtonView_btnIcon)");
                SynergyActionsTests.Type(phone, "(Search Employees)", "smit");
                var found = Tap(phone, "tap: (SearchOverlayView_btnSearch)");
                Assert.Contains("row: Lucas Smit", found);
                Assert.DoesNotContain("Jan de Vries", found);
            }
        }

        /// <summary>An employee's team shows their manager.</summary>
        [Fact]
        public void AnEmployeesTeamShowsTheManager()
        {
            using (var phone = Open("Employees"))
            {
                Tap(phone, "row: Lucas Smit");
                if (phone.Screen().Contains("tap: Got it!"))
                {
                    Tap(phone, "tap: Got it!");
                }
                var team = Tap(phone, "tap: Team");
                Assert.Contains("group: Manager", team);
                Assert.Contains("row: Peter Jansen", team);
            }
        }
    }
}
