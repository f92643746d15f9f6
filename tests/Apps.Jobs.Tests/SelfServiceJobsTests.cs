using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace Apps.Jobs.Tests
{
    /// <summary>SelfService: each item of its menu opens its screen with the server's rows, and a row its card.</summary>
    [Collection("Phones")]
    public class SelfServiceJobsTests
    {
        private readonly Device.Phone _phone;

        public SelfServiceJobsTests(Phones phones)
        {
            _phone = phones.LoggedIn("selfservice");
        }

        /// <summary>A request opens through its loader, which fetches it before the card shows it.</summary>
        [Fact]
        public void TheWorkflowListsTheRequestsToActOnAndARequestOpensOnItsCard()
        {
            var inbox = Menu(_phone, "Workflow");
            Assert.Contains("Christmas holiday | Leave | Approve", inbox);
            Assert.Contains("Train tickets customer visit | Expense claim", inbox);

            var card = Tap(_phone, "Christmas holiday");
            Assert.Contains("row: Requested by | Maria Bakker", card);
            Assert.Contains("tap: Approve", card);
        }

        /// <summary>The server keeps leave as negative hours; the list asks for those and shows them unsigned.</summary>
        [Fact]
        public void TimeOffListsTheLeaveRequestsAndOneOpensOnItsCard()
        {
            var list = Menu(_phone, "TimeOff");
            Assert.Contains("Christmas holiday | Open | 32", list);
            Assert.Contains("Summer holiday | Approved | 80", list);

            Assert.Contains("label: From", Tap(_phone, "Christmas holiday"));
        }

        [Fact]
        public void SickLeaveListsTheSickLeaveRequestsAndOneOpensOnItsCard()
        {
            var list = Menu(_phone, "Sick Leave");
            Assert.Contains("Dentist | 4", list);
            Assert.Contains("Flu | 16", list);

            Assert.Contains("Requested by | Jan de Vries", Tap(_phone, "Dentist"));
        }

        [Fact]
        public void EmployeesListsTheStaffAndOneOpensOnTheirCard()
        {
            var list = Menu(_phone, "Employees");
            Assert.Contains("row: Maria Bakker | Sales manager", list);
            Assert.Contains("row: Emma Mulder | HR officer", list);

            Tap(_phone, "Maria Bakker");
            Assert.Contains("row: Sophie Visser | Account manager", Tap(_phone, "Team"));
        }

        [Fact]
        public void SalarySlipsListTheUsersPayslips()
        {
            var list = Menu(_phone, "Salary Slips");
            Assert.Contains("Payslip November 2026", list);
            Assert.Contains("Payslip October 2026", list);
        }

        [Fact]
        public void PersonalFilesListTheUsersFilesAndOneOpensOnItsCard()
        {
            var list = Menu(_phone, "Personal Files");
            Assert.Contains("Employment contract | Personnel file", list);
            Assert.Contains("First aid certificate | Personnel file", list);

            Assert.Contains("Attachments", Tap(_phone, "Employment contract"));
        }

        [Fact]
        public void TheTimelineShowsThePostsAndTheGroupsTheirMembers()
        {
            Assert.Contains("Board meeting moved to Tuesday.", Menu(_phone, "Timeline"));

            var groups = Menu(_phone, "Groups");
            Assert.Contains("Sales | Leads, wins and quotes.", groups);
            Assert.Contains("New seal kits for the P-12 pumps", Tap(_phone, "Service team"));
        }
    }
}
