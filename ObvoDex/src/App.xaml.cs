/*
 * Builds the CRM app on SynergyApplication: the constructor hands the base the platform setup and
 * a new CRMApplicationInfo, and the overrides supply what the base asks for. ProvideTerms folds
 * several module term tables into one dictionary, GetMenuCounter answers every identifier with
 * zero, and RegisterDependencies fills the container. Registration runs in three stages: the
 * modules, then a keyed entity loader, then the entities, each with a card configuration that
 * lists the monitor items its card can show. The account and employee cards both get an
 * opportunities item, made by one local factory so that each card holds its own instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy;
using ObvoDex.Constants;
using ObvoDex.Helpers;
using TorveDor.Account;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using TorveDor.Account.ViewModels;
using TorveDor.Account.Views;
using TorveDor.Document;
using TorveDor.Document.Constants;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using TorveDor.Document.Views;
using TorveDor.Employee;
using TorveDor.Employee.Constants;
using TorveDor.Employee.Models;
using TorveDor.Employee.ViewModels;
using TorveDor.Employee.Views;
using TorveDor.Opportunity;
using TorveDor.Opportunity.Models;
using TorveDor.Opportunity.ViewModels;
using TorveDor.Report;
using TorveDor.Request;
using TorveDor.Request.Constants;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using TorveDor.Social;

namespace ObvoDex
{
    public partial class App : SynergyApplication
    {
        /// <summary>
        /// Passes the CRM application info (identity, CRM settings, menu) to the base application
        /// along with the platform setup.
        /// </summary>
        public App(PlatformSetup setup) : base(setup, new CRMApplicationInfo())
        {
            // InitializeComponent loads the XAML half of this partial class, and it runs only
            // after the base constructor has received the setup and the application info.
            InitializeComponent();
        }

        /// <summary>
        /// Merges the term tables of the modules the app uses. A term id found in more than one
        /// table keeps the value of the table merged last.
        /// </summary>
        protected override Dictionary<string, string> ProvideTerms()
        {
            // The request table is the starting dictionary, and the loop below writes into it
            // directly, so any id it shares with a later table ends up with that table's value.
            var terms = TorveDor.Request.Helpers.Terms.GetRequestTerms();
            // The order of this array sets precedence. For example, if the employee and
            // opportunity tables both held id "291", the opportunity value would remain, because
            // that table is merged last.
            var tables = new[]
            {
                TorveDor.Employee.Helpers.Terms.GetEmployeeTerms(),
                TorveDor.Document.Helpers.Terms.GetDocumentTerms(),
                TorveDor.Social.Helpers.Terms.GetSocialTerms(),
                TorveDor.Opportunity.Helpers.Terms.GetOpportunityTerms(),
            };
            foreach (var table in tables)
            {
                foreach (var item in table)
                {
                    // The indexer adds a new key or overwrites an existing one, so a duplicate id
                    // never throws as Dictionary.Add would.
                    terms[item.Key] = item.Value;
                }
            }
            // The result holds the union of all five tables' ids, with each value coming from the
            // last table that defines it.
            return terms;
        }

        /// <summary>
        /// No menu entry has an unread counter.
        /// </summary>
        public override Task<int> GetMenuCounter(string identifier)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Registers core, the modules the opportunity screens open (accounts, contacts,
        /// employees, documents, requests), those the Android setup serves (request and social
        /// push, reports), the opportunity module, the sales-forecast loader and the entity cards.
        /// </summary>
        protected override void RegisterDependencies(IDependencyRegistrator container)
        {
            // Each module registers its own services into the shared container. The entity
            // registrations below refer to view models and views from these modules (account,
            // contact, employee, document, request, opportunity), so the modules come first.
            CoreModule.Register(container);
            RequestModule.Register(container);
            AccountModule.Register(container);
            EmployeeModule.Register(container);
            DocumentModule.Register(container);
            SocialModule.Register(container);
            ReportModule.Register(container);
            OpportunityModule.Register(container);

            // Opens a request used in the sales budget in the sales forecast card.
            container.Register<IEntityLoader<Guid>, CRMRequestLoader>(serviceKey: "SalesForecast");

            // The account and employee cards show their won and lost opportunities.
            // Each card gets its own item, as a card hides the items its entity switches off.
            MonitorItem Opportunities() => new OpportunitiesMonitorItem
            {
                Identifier = "Opportunities",
                AnalyticsEvent = "OpportunitiesTapped",
                Caption = "Opportunities",
                ScreenName = "Opportunities",
                Icon = SvgIconLoader.GetStream(typeof(CRMIcons), CRMIcons.Opportunity),
                ViewModelType = typeof(IOpportunityWonLostViewModel),
                TermId = "34680"
            };

            // The account card lists its items in this order: info, contacts, requests, documents,
            // then opportunities. The list is passed to the card configuration in the same order
            // it is built here.
            container.RegisterEntity(new AccountEntity
            {
                CardConfiguration = new CardConfiguration<IAccountCardViewModel, AccountCardViewModel, AccountCardView, AccountCardViewTablet>(new List<MonitorItem>
                {
                    new AccountCardInfoMonitorItem
                    {
                        // The account info item and the contact info item share the caption
                        // "Info", term id "4637" and the CircleInfo icon, but they differ in
                        // identifier, analytics event and view model.
                        Identifier = "AccountCardInfo",
                        AnalyticsEvent = "AccountCardInfoTapped",
                        Caption = "Info",
                        ScreenName = "AccountCardInfo",
                        Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                        ViewModelType = typeof(IAccountCardInfoViewModel),
                        TermId = "4637"
                    },
                    new ContactsMonitorItem
                    {
                        Identifier = "Contact",
                        AnalyticsEvent = "ContactsTapped",
                        ScreenName = "Contacts",
                        Caption = "Contacts",
                        Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson),
                        TermId = "291",
                        ViewModelType = typeof(IContactListViewModel)
                    },
                    new RequestMonitorItem
                    {
                        Identifier = "Request",
                        ScreenName = "ActivitiesList",
                        AnalyticsEvent = "RequestsTapped",
                        Caption = "Requests",
                        Icon = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request),
                        TermId = "17",
                        ViewModelType = typeof(IRequestListViewModel)
                    },
                    new DocumentMonitorItem
                    {
                        Identifier = "Document",
                        AnalyticsEvent = "DocumentsTapped",
                        ScreenName = "Documents",
                        Caption = "Documents",
                        Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document),
                        TermId = "8550",
                        ViewModelType = typeof(IDocumentListViewModel)
                    },
                    Opportunities()
                })
            });
            // The contact card gets only its info item, so it shows no contacts, requests,
            // documents or opportunities.
            container.RegisterEntity(new ContactEntity
            {
                CardConfiguration = new CardConfiguration<IContactCardViewModel, ContactCardViewModel, ContactCardView, ContactCardViewTablet>(new List<MonitorItem>
                {
                    new ContactCardInfoMonitorItem
                    {
                        // The identifier, screen name and analytics event all use the same string,
                        // following the pattern of the account info item above.
                        Identifier = "ContactCardInfo",
                        AnalyticsEvent = "ContactCardInfoTapped",
                        Caption = "Info",
                        ScreenName = "ContactCardInfo",
                        Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                        ViewModelType = typeof(IContactCardInfoViewModel),
                        TermId = "4637"
                    }
                })
            });
            // The employee card shows its team and then opportunities. Opportunities() is called
            // again here, so this card gets a separate OpportunitiesMonitorItem from the account
            // card's.
            container.RegisterEntity(new EmployeeEntity
            {
                CardConfiguration = new CardConfiguration<IEmployeeCardViewModel, EmployeeCardViewModel, EmployeeCardView, EmployeeCardViewTablet>(new List<MonitorItem>
                {
                    new TeamMonitorItem
                    {
                        // TermId "37846" is used only by this team item.
                        Identifier = "Team",
                        AnalyticsEvent = "TeamTapped",
                        Caption = "Team",
                        ScreenName = "Team",
                        Icon = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Team),
                        ViewModelType = typeof(ITeamViewModel),
                        TermId = "37846"
                    },
                    Opportunities()
                })
            });
            // The document card passes three types and no tablet view, and it has no monitor item
            // list, unlike the account, contact and employee cards.
            container.RegisterEntity(new DocumentEntity
            {
                CardConfiguration = new CardConfiguration<IDocumentCardViewModel, DocumentCardViewModel, DocumentCardView>()
            });
            // The request card, like the edit and appointment cards below, passes a tablet view
            // but no monitor items.
            container.RegisterEntity(new RequestEntity
            {
                CardConfiguration = new CardConfiguration<IActivityCardViewModel, ActivityCardViewModel, ActivityCardView, ActivityCardViewTablet>()
            });
            // Editing a request is registered as an entity of its own. It has its own edit view
            // model and views, separate from the read-only request card above.
            container.RegisterEntity(new EditRequestEntity
            {
                CardConfiguration = new CardConfiguration<IRequestCardEditViewModel, RequestCardEditViewModel, RequestCardEditView, RequestCardEditViewTablet>()
            });
            // The appointment entity is registered last, with a card configuration that has phone
            // and tablet views and no monitor items.
            container.RegisterEntity(new AppointmentEntity
            {
                CardConfiguration = new CardConfiguration<IAppointmentCardViewModel, AppointmentCardViewModel, AppointmentCardView, AppointmentCardViewTablet>()
            });
        }
    }
}
