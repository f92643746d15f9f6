using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Device;
using TorveDor.Opportunity.ViewModels;
using Xamarin.Forms;
using Xunit;
using static Apps.Jobs.Tests.Phones;

namespace ObvoDex.Tests
{
    /// <summary>
    /// ObvoDex logged in as Maria Bakker, who owns the opportunities, to the server stand-in in the
    /// test process. One server serves each class's phone: the card view models of an earlier
    /// phone stay subscribed to the app-wide refresh messages and reload from it.
    /// </summary>
    public sealed class CrmPhone : IDisposable
    {
        private static readonly Microsoft.AspNetCore.Builder.WebApplication _server = Server.Program.Start(new[] { "--urls", "http://127.0.0.1:0" });

        public CrmPhone()
        {
            Phone = Device.Phone.Start("obvodex", Path.Combine(Path.GetTempPath(), "crm-tests-" + Guid.NewGuid().ToString("N")));
            Phone.Log = TextWriter.Null;
            global::Jobs.Shared.PhoneSteps.LogIn(Phone, _server.Urls.First(), "mbakker", "harbour2");
        }

        public Phone Phone { get; }

        public void Dispose()
        {
            Phone.Dispose();
        }
    }

    /// <summary>ObvoDex's jobs, from its home (the opportunities) through the cards they open.</summary>
    [Collection("IoC")]
    public class ObvoDexJobsTests : IClassFixture<CrmPhone>
    {
        private readonly Phone _phone;

        public ObvoDexJobsTests(CrmPhone phone)
        {
            _phone = phone.Phone;
            Menu(_phone, "Opportunities");
        }

        /// <summary>The view model of the screen on top (the card's own commands that its phone view shows no button for).</summary>
        internal static T Current<T>() where T : class
        {
            Page page = Application.Current.MainPage;
            for (var next = page; next != null; next = next is FlyoutPage flyout ? flyout.Detail : (next as IPageContainer<Page>)?.CurrentPage)
            {
                page = next;
            }

            return new Element[] { page }.Concat(page.LogicalChildren).Select(e => e.BindingContext).OfType<T>().First();
        }

        internal static void Run(Phone phone, ICommand command)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => command.Execute(null));
            phone.WaitForIdle();
        }

        [Fact]
        public void TheMenuCaptionIsTranslated()
        {
            Tap(_phone, "open the menu");
            var menu = _phone.Screen();
            Assert.Contains("row: Opportunities", menu);
            Assert.DoesNotContain("$", menu);
            Tap(_phone, "close the menu");
        }

        [Fact]
        public void TheHomeListsTheUsersOpenOpportunities()
        {
            var home = _phone.Screen();
            Assert.Contains("Solar inverter service | Qualification | Polder Energy", home);
            Assert.Contains("Maintenance contract 2027 | Proposal | Bright Marine BV", home);
            Assert.DoesNotContain("Warehouse pumps", home);
        }

        /// <summary>An opportunity opens on its card, with the steps of its sales cycle in the history.</summary>
        [Fact]
        public void AnOpportunityOpensOnItsCardWithItsHistory()
        {
            var card = Tap(_phone, "Solar inverter service");
            Assert.Contains("label: Planned Amount", card);
            Assert.Contains("tap: Polder Energy | Account", card);
            Assert.Contains("tap: Daan de Boer | Contact", card);

            var model = Current<OpportunityCardViewModel>();
            Assert.Equal(new Guid("00000000-0000-0000-0008-000000000026"), Assert.Single(model.History).RequestID);
        }

        [Fact]
        public void TheCardsTabsListTheOpportunitysContactsDocumentsAndRequests()
        {
            Tap(_phone, "Solar inverter service");
            Assert.Contains("row: Daan de Boer", Tap(_phone, "Contacts"));
            _phone.Send("back");
            Assert.Contains("Site survey solar inverters", Tap(_phone, "Documents"));
            _phone.Send("back");
            var requests = Tap(_phone, "Requests");
            Assert.Contains("Site visit Polder Energy", requests);
            Assert.DoesNotContain("Solar inverter service - lead", requests);
        }

        /// <summary>A deal that stands for a sales forecast opens the forecast's request.</summary>
        [Fact]
        public void AForecastOpensOnTheSalesForecastCard()
        {
            var card = Tap(_phone, "Maintenance contract 2027");
            Assert.Contains("tap: Approve", card);
            Assert.Contains("row: Request ID | 2026108", card);
        }

        /// <summary>The account card's Opportunities item lists the account's deals by status.</summary>
        [Fact]
        public void TheAccountCardListsItsOpportunities()
        {
            Tap(_phone, "Solar inverter service");
            Tap(_phone, "Polder Energy");
            Assert.Contains("Solar inverter service | Qualification", Tap(_phone, "Opportunities"));
        }

        /// <summary>The employee card's Opportunities item: the won and lost filter of the owner's deals.</summary>
        [Fact]
        public void TheEmployeeCardListsTheWonAndLostOpportunities()
        {
            Tap(_phone, "Maintenance contract 2027");
            Tap(_phone, "Requested by");
            var list = Tap(_phone, "Opportunities");
            Assert.Contains("Solar inverter service", list);

            _phone.Send("type " + Number(list, "\"Open\"") + " Lost");
            var lost = _phone.Screen();
            Assert.Contains("Filter subscription | Closed | Dune Logistics", lost);
            Assert.Contains("label: EUR 2300.00", Tap(_phone, "Filter subscription"));
        }
    }

    /// <summary>The card's edit and lost actions, each on a phone of its own; the lost one on a deal that the other tests don't open.</summary>
    [Collection("IoC")]
    public class ObvoDexEditTests : IClassFixture<CrmPhone>
    {
        private readonly Phone _phone;

        public ObvoDexEditTests(CrmPhone phone)
        {
            _phone = phone.Phone;
        }

        [Fact]
        public void EditingAnOpportunitySavesItOnTheServer()
        {
            Tap(_phone, "Solar inverter service");
            var edit = Tap(_phone, "OpportunityCardView_btnEdit");
            _phone.Send("type " + Number(edit, "\"6400\"") + " 7100");
            _phone.Send("tap " + Number(edit, "(IconLabelButtonView_btnIcon)"));
            Assert.Contains("label: EUR 7100.00", _phone.Screen());
            Assert.Contains("Solar inverter service | Qualification | Polder Energy | 03/01/2027 | EUR 7100.00", Menu(_phone, "Opportunities"));
        }
    }

    [Collection("IoC")]
    public class ObvoDexLostTests : IClassFixture<CrmPhone>
    {
        private readonly Phone _phone;

        public ObvoDexLostTests(CrmPhone phone)
        {
            _phone = phone.Phone;
        }

        [Fact]
        public void MarkingAnOpportunityLostTakesAReasonAndACompetitor()
        {
            Tap(_phone, "Heat pump retrofit");
            Tap(_phone, "OpportunityCardView_btnOptions");
            var lost = Tap(_phone, "Lost");
            var reason = Number(lost, "(EditableFieldView_btnValue)");
            _phone.Send("tap " + reason);
            Tap(_phone, "Price too high");
            _phone.Send("tap " + (reason + 1));
            var filled = Tap(_phone, "Nordwave Tech");
            Assert.Contains("Reason | Price too high | Lost to Competitor | Nordwave Tech", filled);

            _phone.Send("tap " + filled.Split('\n').Last(line => line.EndsWith("tap: Lost")).Split('.')[0].Trim());
            Assert.Contains("label: Lost", _phone.Screen());
            Assert.False(ObvoDexJobsTests.Current<OpportunityCardViewModel>().LostCommandVisible);
            Tap(_phone, "Tulip Foods");
            _phone.Send("type " + Number(Tap(_phone, "Opportunities"), "\"Open\"") + " Lost");
            Assert.Contains("Heat pump retrofit", _phone.Screen());
            Assert.DoesNotContain("Heat pump retrofit", Menu(_phone, "Opportunities"));
        }
    }
}
