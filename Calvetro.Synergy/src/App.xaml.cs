/*
 * Configures the Synergy app on top of SynergyApplication. It merges the terms of each menu module
 * into one dictionary and answers menu badge counts from the request and hour entry repositories.
 * It registers every module, the app's own screens and the entity cards with their tab items in
 * the container. Several tab items are built once and placed in more than one card's list, so the
 * same object serves more than one card.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calvetro.SelfService.Repositories;
using Calvetro.SelfService.ViewModels;
using Calvetro.SelfService.Views;
using Calvetro.Synergy.ViewModels;
using Calvetro.Synergy.Views;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy;
using DryIoc;
using TorveDor.Absence;
using TorveDor.Absence.ViewModels;
using TorveDor.Absence.Views;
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
using TorveDor.Expense;
using TorveDor.Expense.ViewModels;
using TorveDor.Expense.Views;
using TorveDor.Item;
using TorveDor.Item.ViewModels;
using TorveDor.Item.Views;
using TorveDor.Project;
using TorveDor.Project.Constants;
using TorveDor.Project.Models;
using TorveDor.Project.ViewModels;
using TorveDor.Project.Views;
using TorveDor.Report;
using TorveDor.Request;
using TorveDor.Request.Constants;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.Repositories;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.HourEntry.Views;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using TorveDor.Social;

namespace Calvetro.Synergy
{
    public partial class App : SynergyApplication
    {
        /// <summary>
        /// Passes the Synergy application info (identity, settings to fetch, menu) to the base
        /// application along with the platform setup.
        /// </summary>
        public App(PlatformSetup setup) : base(setup, new SynergyApplicationInfo())
        {
            // Loads the XAML half of this partial class after the base constructor has received
            // the setup and application info.
            InitializeComponent();
        }

        /// <summary>
        /// Merges the term tables of the modules the menu uses. A term id found in more than one
        /// table keeps the value of the table merged last.
        /// </summary>
        protected override Dictionary<string, string> ProvideTerms()
        {
            // The request table is the starting dictionary and is changed in place. Every later
            // table writes into it, so with this order the Social table wins any id clash.
            var terms = TorveDor.Request.Helpers.Terms.GetRequestTerms();
            var tables = new[]
            {
                TorveDor.Request.HourEntry.Helpers.Terms.GetPSATerms(),
                TorveDor.Opportunity.Helpers.Terms.GetOpportunityTerms(),
                TorveDor.Account.Helpers.Terms.GetAccountTerms(),
                TorveDor.Employee.Helpers.Terms.GetEmployeeTerms(),
                TorveDor.Expense.Helpers.Terms.GetExpenseTerms(),
                TorveDor.Document.Helpers.Terms.GetDocumentTerms(),
                TorveDor.Project.Helpers.Terms.GetProjectTerms(),
                TorveDor.Social.Helpers.Terms.GetSocialTerms(),
            };
            foreach (var table in tables)
            {
                foreach (var item in table)
                {
                    // The indexer is used instead of Add, so a duplicate id overwrites the earlier
                    // value instead of throwing.
                    terms[item.Key] = item.Value;
                }
            }
            return terms;
        }

        /// <summary>
        /// Workflow counts the unread inbox requests and Overduelist the overdue hour entries.
        /// Every other entry gets 0.
        /// </summary>
        public override async Task<int> GetMenuCounter(string identifier)
        {
            // Identifiers are compared exactly and case-sensitively, so "workflow" falls through
            // to 0.
            if (identifier == "Workflow")
            {
                // ReturnDefault yields null instead of throwing when no repository is registered,
                // which gives a count of 0.
                var requestRepository = IoC.Container.Resolve<IRequestRepository>(IfUnresolved.ReturnDefault);
                return requestRepository == null ? 0 : await requestRepository.GetUnreadCount();
            }
            if (identifier == "Overduelist")
            {
                // Same pattern as above: a missing hour entry repository gives 0 instead of an
                // exception.
                var hourEntryRepository = IoC.Container.Resolve<IHourEntryRepository>(IfUnresolved.ReturnDefault);
                return hourEntryRepository == null ? 0 : await hourEntryRepository.CountOverdueItems();
            }
            return 0;
        }

        /// <summary>
        /// Registers core and the modules that the menu opens (Request with hour entry, Opportunity,
        /// Absence, Expense, Account with Nearby, Employee, Document with notes, Item, Survey,
        /// Project, Report, Social; chat comes with SynergyApplication), then the app's own
        /// screens: the first-start menu selector, salary slips and personal files, and the
        /// entity cards of those modules.
        /// </summary>
        protected override void RegisterDependencies(IDependencyRegistrator container)
        {
            // Core is registered first, ahead of the feature modules and the app's own
            // registrations below.
            CoreModule.Register(container);
            RequestModule.Register(container);
            TorveDor.Opportunity.OpportunityModule.Register(container);
            // A forecast row opens its request in the sales forecast card, as in ObvoDex.
            container.Register<IEntityLoader<System.Guid>, ObvoDex.Helpers.CRMRequestLoader>(serviceKey: "SalesForecast");
            AbsenceModule.Register(container);
            ExpenseModule.Register(container);
            AccountModule.Register(container);
            EmployeeModule.Register(container);
            DocumentModule.Register(container);
            ItemModule.Register(container);
            TorveDor.Survey.SurveyModule.Register(container);
            ProjectModule.Register(container);
            ReportModule.Register(container);
            SocialModule.Register(container);

            // RegisterViewModel ties each view model interface to its implementation and view, so
            // resolving the interface also brings the matching screen.
            container.RegisterViewModel<IMenuSelectorViewModel, MenuSelectorViewModel, MenuSelectorView>();
            // The document repository is registered here, alongside the payroll and personal files
            // screens.
            container.Register<IESSDocumentRepository, ESSDocumentRepository>();
            container.RegisterViewModel<IPayrollListViewModel, PayrollListViewModel, PayrollListView>();
            container.RegisterViewModel<IPersonalFilesViewModel, PersonalFilesViewModel, PersonalFilesView>();

            // Each item is one tab on an entity card. Identifier, analytics event and screen name
            // are strings, so a typo gives no compile error. TermId refers to an id in the merged
            // term dictionary.
            var accountCardInfo = new AccountCardInfoMonitorItem
            {
                Identifier = "AccountCardInfo",
                AnalyticsEvent = "AccountCardInfoTapped",
                Caption = "Info",
                ScreenName = "AccountCardInfo",
                Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                ViewModelType = typeof(IAccountCardInfoViewModel),
                TermId = "4637"
            };
            // Used only in the account card's list.
            var contacts = new ContactsMonitorItem
            {
                Identifier = "Contact",
                AnalyticsEvent = "ContactsTapped",
                ScreenName = "Contacts",
                Caption = "Contacts",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson),
                TermId = "291",
                ViewModelType = typeof(IContactListViewModel)
            };
            // This instance goes into both the account and the project card lists, so any change
            // to it shows on both cards.
            var requests = new RequestMonitorItem
            {
                Identifier = "Request",
                ScreenName = "ActivitiesList",
                AnalyticsEvent = "RequestsTapped",
                Caption = "Requests",
                Icon = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request),
                TermId = "17",
                ViewModelType = typeof(IRequestListViewModel)
            };
            // Like requests, this one object is shared by the account and project cards.
            var documents = new DocumentMonitorItem
            {
                Identifier = "Document",
                AnalyticsEvent = "DocumentsTapped",
                ScreenName = "Documents",
                Caption = "Documents",
                Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document),
                TermId = "8550",
                ViewModelType = typeof(IDocumentListViewModel)
            };
            var accountCardSocial = new AccountCardSocialMonitorItem
            {
                Identifier = "AccountCardSocial",
                AnalyticsEvent = "AccountCardSocialTapped",
                Caption = "Social",
                ScreenName = "AccountCardSocial",
                Icon = SvgIconLoader.GetStream(CoreIcons.ExternalLink),
                ViewModelType = typeof(IAccountCardSocialViewModel),
                TermId = "41543"
            };
            var personLinks = new PersonLinksMonitorItem
            {
                Identifier = "PersonLinks",
                AnalyticsEvent = "PersonLinksTapped",
                Caption = "Links",
                ScreenName = "PersonLinks",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Account),
                ViewModelType = typeof(IPersonLinksViewModel),
                TermId = "8731"
            };
            // Uses the same caption, icon and term id 4637 as the account info tab, but a
            // different identifier and view model.
            var contactCardInfo = new ContactCardInfoMonitorItem
            {
                Identifier = "ContactCardInfo",
                AnalyticsEvent = "ContactCardInfoTapped",
                Caption = "Info",
                ScreenName = "ContactCardInfo",
                Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                ViewModelType = typeof(IContactCardInfoViewModel),
                TermId = "4637"
            };
            var contactCardSocial = new ContactCardSocialMonitorItem
            {
                Identifier = "ContactCardSocial",
                AnalyticsEvent = "ContactCardSocialTapped",
                Caption = "Social",
                ScreenName = "ContactCardSocial",
                Icon = SvgIconLoader.GetStream(CoreIcons.ExternalLink),
                ViewModelType = typeof(IContactCardSocialViewModel),
                TermId = "41543"
            };
            // The only tab on the employee card.
            var team = new TeamMonitorItem
            {
                Identifier = "Team",
                AnalyticsEvent = "TeamTapped",
                Caption = "Team",
                ScreenName = "Team",
                Icon = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Team),
                ViewModelType = typeof(ITeamViewModel),
                TermId = "37846"
            };
            var members = new MemberMonitorItem
            {
                Identifier = "Members",
                AnalyticsEvent = "MembersTapped",
                Caption = "Members",
                ScreenName = "Members",
                Icon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.Members),
                ViewModelType = typeof(IMemberListViewModel),
                TermId = "6171"
            };
            // The only item here with a MinimumServerVersion. It is set to 262.1, and it appears
            // only on the project card.
            var children = new ProjectMonitorItem
            {
                Identifier = "Children",
                AnalyticsEvent = "ChildrenTapped",
                Caption = "Children",
                ScreenName = "Children",
                Icon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.SubProjects),
                ViewModelType = typeof(IProjectListViewModel),
                TermId = "34066",
                MinimumServerVersion = 262.1
            };

            // With four type arguments the configuration names the view model interface, its
            // implementation, the phone view and the tablet view. The three-argument forms further
            // down name no tablet view.
            container.RegisterEntity(new RequestEntity
            {
                CardConfiguration = new CardConfiguration<IActivityCardViewModel, ActivityCardViewModel, ActivityCardView, ActivityCardViewTablet>()
            });
            container.RegisterEntity(new EditRequestEntity
            {
                CardConfiguration = new CardConfiguration<IRequestCardEditViewModel, RequestCardEditViewModel, RequestCardEditView, RequestCardEditViewTablet>()
            });
            container.RegisterEntity(new AppointmentEntity
            {
                CardConfiguration = new CardConfiguration<IAppointmentCardViewModel, AppointmentCardViewModel, AppointmentCardView, AppointmentCardViewTablet>()
            });
            container.RegisterEntity(new HourEntryEntity
            {
                CardConfiguration = new CardConfiguration<IHourEntryFullCardViewModel, HourEntryFullCardViewModel, HourEntryFullCardView, HourEntryFullCardViewTablet>()
            });
            container.RegisterEntity(new TimeOffEntity
            {
                CardConfiguration = new CardConfiguration<ITimeOffCardViewModel, TimeOffCardViewModel, TimeOffCardView>()
            });
            container.RegisterEntity(new SickLeaveEntity
            {
                CardConfiguration = new CardConfiguration<ISickLeaveCardViewModel, SickLeaveCardViewModel, SickLeaveCardView>()
            });
            // Passes null explicitly as the tab list. The item card below does the same.
            container.RegisterEntity(new ExpenseEntity
            {
                CardConfiguration = new CardConfiguration<IExpenseClaimViewModel, ExpenseClaimViewModel, ExpenseClaimView>(null)
            });
            // The account card gets six tabs in this list order: info, contacts, requests,
            // documents, social and links.
            container.RegisterEntity(new AccountEntity
            {
                CardConfiguration = new CardConfiguration<IAccountCardViewModel, AccountCardViewModel, AccountCardView, AccountCardViewTablet>(
                    new List<MonitorItem> { accountCardInfo, contacts, requests, documents, accountCardSocial, personLinks })
            });
            container.RegisterEntity(new ContactEntity
            {
                CardConfiguration = new CardConfiguration<IContactCardViewModel, ContactCardViewModel, ContactCardView, ContactCardViewTablet>(
                    new List<MonitorItem> { contactCardInfo, contactCardSocial })
            });
            container.RegisterEntity(new EmployeeEntity
            {
                CardConfiguration = new CardConfiguration<IEmployeeCardViewModel, EmployeeCardViewModel, EmployeeCardView, EmployeeCardViewTablet>(new List<MonitorItem> { team })
            });
            container.RegisterEntity(new DocumentEntity
            {
                CardConfiguration = new CardConfiguration<IDocumentCardViewModel, DocumentCardViewModel, DocumentCardView>()
            });
            // ItemCardView fills both the phone and the tablet view slots.
            container.RegisterEntity(new ItemEntity
            {
                CardConfiguration = new CardConfiguration<IItemCardViewModel, ItemCardViewModel, ItemCardView, ItemCardView>(null)
            });
            // The project card reuses the requests and documents objects from the account card and
            // adds members and children.
            container.RegisterEntity(new ProjectEntity
            {
                CardConfiguration = new CardConfiguration<IProjectCardViewModel, ProjectCardViewModel, ProjectCardView, ProjectCardViewTablet>(
                    new List<MonitorItem> { requests, documents, members, children })
            });
        }
    }
}
