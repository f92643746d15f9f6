/*
 * Boots the hour-entry app on the shared application base and wires up its content. The
 * constructor hands the base class a new HourEntryApplicationInfo. ProvideTerms merges the PSA,
 * project and account term dictionaries into one. GetMenuCounter reports overdue hour entries from
 * the resolved repository. RegisterDependencies first registers the shared modules, then builds
 * one entity per record kind, each with a card configuration. Some cards also get a list of
 * monitor items, some of those item objects are shared between lists, and every entity is
 * registered with the container at the end.
 */
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Models;
using TorveDor.Account;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using TorveDor.Account.ViewModels;
using TorveDor.Account.Views;

using TorveDor.Request.Repositories;
using global::Xamarin.Forms;
using global::Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using DryIoc;
using TorveDor.Absence;
using TorveDor.Document;

using TorveDor.Request;
using TorveDor.Request.HourEntry.Repositories;


using CyveTix.App;
using TorveDor.Absence.ViewModels;
using TorveDor.Absence.Views;
using TorveDor.Employee;
using TorveDor.Employee.Constants;
using TorveDor.Employee.Models;
using TorveDor.Employee.ViewModels;
using TorveDor.Employee.Views;
using TorveDor.Project;
using TorveDor.Project.Constants;
using TorveDor.Project.Models;
using TorveDor.Project.ViewModels;
using TorveDor.Project.Views;
using TorveDor.Request.HourEntry;
using TorveDor.Request.HourEntry.Helpers;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.HourEntry.Views;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;

using TorveDor.Account.Helpers;
using TorveDor.Document.Constants;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using TorveDor.Document.Views;
using TorveDor.Request.Helpers;
using TorveDor.Request.Constants;
using Terms = TorveDor.Request.HourEntry.Helpers.Terms;

namespace Calvetro.HourEntry
{
    public partial class App : SynergyApplication
    {
        /// <summary>
        /// The application info is created here and given to the base class, so identity, settings
        /// and menu come from HourEntryApplicationInfo rather than from this class.
        /// </summary>
        public App(PlatformSetup setup) : base(setup, new HourEntryApplicationInfo())
        {
            // Loads the XAML half of this partial class.
            InitializeComponent();
        }

        
        /// <summary>
        /// Builds the term table by extending the PSA dictionary with project terms and then
        /// account terms. Dictionary.Add throws ArgumentException on a key it already holds, so
        /// term ids must be unique across all three sources.
        /// </summary>
        protected override Dictionary<string, string> ProvideTerms()
		{
            var projectTerms = TorveDor.Project.Helpers.Terms.GetProjectTerms();
            var accountTerms = TorveDor.Account.Helpers.Terms.GetAccountTerms();

           // The dictionary returned by GetPSATerms is filled in place and returned, not copied
           // first.
           var returnList = TorveDor.Request.HourEntry.Helpers.Terms.GetPSATerms();
            // Project terms are added before account terms. A key present in both the PSA and
            // project sets throws here, and the method then returns nothing.
            foreach (var item in projectTerms)
            {
                returnList.Add(item.Key, item.Value);
            }

            // Account keys must be absent from both the PSA and the project sets already merged
            // in.
            foreach (var item in accountTerms)
            {
                returnList.Add(item.Key, item.Value);
            }
            
            
            return returnList;
		}
        
        /// <summary>
        /// The identifier argument is not read, so every menu item that asks gets the same overdue
        /// count.
        /// </summary>
        public override Task<int> GetMenuCounter(string identifier)
        {
            var overdueRepo = IoC.Container.Resolve<IHourEntryRepository>();
            // If no repository is resolved, the method falls through and reports zero instead of
            // failing.
            if (overdueRepo != null)
            {
                return overdueRepo.CountOverdueItems();
            }

            // Wraps the constant 0 in a task so both branches return Task<int>.
            return Task.Run(() =>
            {
                return 0;
            });
        }


        /// <summary>
        /// The shared modules are registered first, and only then are the entities built and
        /// registered. Project and Account take an extra false argument that the other modules
        /// don't.
        /// </summary>
        protected override void RegisterDependencies(CyveTix.App.Helpers.IDependencyRegistrator container)
        {
            CyveTix.App.CoreModule.Register(container);
            TorveDor.Request.RequestModule.Register(container);
            TorveDor.Absence.AbsenceModule.Register(container);
            TorveDor.Employee.EmployeeModule.Register(container);
            TorveDor.Document.DocumentModule.Register(container);
            TorveDor.Account.AccountModule.Register(container, false);
            TorveDor.Project.ProjectModule.Register(container, false);

            // Each CardConfiguration names a view-model interface, its implementation and a view
            // type. Some also name a Tablet-suffixed view, and some take a list of monitor items
            // in the constructor.
            RequestEntity requestEntity = new RequestEntity()
            {
                CardConfiguration = new CardConfiguration<IActivityCardViewModel, ActivityCardViewModel, ActivityCardView, ActivityCardViewTablet>()
            };

            EditRequestEntity editRequestEntity = new EditRequestEntity()
            {
                CardConfiguration = new CardConfiguration<IRequestCardEditViewModel, RequestCardEditViewModel, RequestCardEditView, RequestCardEditViewTablet>()
            };

            // Time-off and sick-leave cards give only three type arguments and no Tablet-suffixed
            // view.
            TimeOffEntity timeOffEntity = new TimeOffEntity()
            {
                CardConfiguration = new CardConfiguration<ITimeOffCardViewModel, TimeOffCardViewModel, TimeOffCardView>()
            };

            SickLeaveEntity sickLeaveEntity = new SickLeaveEntity()
            {
                CardConfiguration = new CardConfiguration<ISickLeaveCardViewModel, SickLeaveCardViewModel, SickLeaveCardView>()
            };

            HourEntryEntity hourEntity = new HourEntryEntity()
            {
                CardConfiguration = new CardConfiguration<IHourEntryFullCardViewModel, HourEntryFullCardViewModel, HourEntryFullCardView, HourEntryFullCardViewTablet>()
            };

           
           

            AppointmentEntity requestAppointmentEntity = new AppointmentEntity()
             {
                 CardConfiguration = new CardConfiguration<IAppointmentCardViewModel, AppointmentCardViewModel,  AppointmentCardView, AppointmentCardViewTablet>()
             };


              // The account-card and contact-card info items share the caption "Info", the
              // CircleInfo icon and term id "4637". They differ in identifier, screen name and
              // view-model type.
              AccountCardInfoMonitorItem  accountCardInfo = new AccountCardInfoMonitorItem
              {
                  Identifier = "AccountCardInfo",
                  AnalyticsEvent = "AccountCardInfoTapped",
                  Caption = "Info",
                  ScreenName = "AccountCardInfo",
                  Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                  ViewModelType = typeof(IAccountCardInfoViewModel),
                  TermId = "4637"
    
              };


            ContactCardInfoMonitorItem contactCardInfo = new ContactCardInfoMonitorItem
            {
                Identifier = "ContactCardInfo",
                AnalyticsEvent = "ContactCardInfoTapped",
                Caption = "Info",
                ScreenName = "ContactCardInfo",
                Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                ViewModelType = typeof(IContactCardInfoViewModel),
                TermId = "4637"
            };

            // This one team instance is placed in both team lists built below.
            TeamMonitorItem team = new TeamMonitorItem
            {
                Identifier = "Team",
                AnalyticsEvent = "TeamTapped",
                Caption = "Team",
                ScreenName = "Team",
                Icon = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Team),
                ViewModelType = typeof(ITeamViewModel),
                TermId = "37846"
            };

            ContactsMonitorItem contactsMonitorItem = new ContactsMonitorItem
            {
                Identifier = "Contact",
                AnalyticsEvent = "ContactsTapped",
                ScreenName = "Contacts",
                Caption = "Contacts",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson),
                TermId = "291",
                ViewModelType = typeof(IContactListViewModel)
            };

            // This request item carries MinimumServerVersion 262.2 and goes into the project
            // card's list. The otherwise identical requestMonitor, which has no minimum version,
            // goes into the account card's list.
            RequestMonitorItem requestMonitorItem = new RequestMonitorItem
            {
                Identifier = "Request",
                ScreenName = "ActivitiesList",
                AnalyticsEvent = "RequestsTapped",
                Caption = "Requests",
                Icon = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request),
                TermId = "17",
                ViewModelType = typeof(IRequestListViewModel),
                MinimumServerVersion = 262.2
            };

            // Despite the project item type, its identifier, caption and screen name are
            // "Children", with the SubProjects icon. It needs server version 262.1, the same
            // threshold BuildMenu uses for its Projects entry.
            ProjectMonitorItem projectMonitorItem = new ProjectMonitorItem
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

            ProjectMonitorItem projectsProject = new ProjectMonitorItem
            {
                Identifier = "Projects",
                AnalyticsEvent = "ProjectsTapped",
                Caption = "Projects",
                ScreenName = "Projects",
                Icon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.Project),
                ViewModelType = typeof(IProjectListViewModel),
                TermId = "8671",
                MinimumServerVersion = 262.1
            };

            // This single document item instance is placed in both the project list and the
            // account list.
            DocumentMonitorItem documentMonitorItem = new DocumentMonitorItem
            {
                Identifier = "Document",
                AnalyticsEvent = "DocumentsTapped",
                ScreenName = "Documents",
                Caption = "Documents",
                Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document),
                TermId = "8550",
                ViewModelType = typeof(IDocumentListViewModel)
            };

            MemberMonitorItem memberMonitor = new MemberMonitorItem
            {
                Identifier = "Members",
                AnalyticsEvent = "MembersTapped",
                Caption = "Members",
                ScreenName = "Members",
                Icon = SvgIconLoader.GetStream(typeof(ProjectIcons), ProjectIcons.Members),
                ViewModelType = typeof(IMemberListViewModel),
                TermId = "6171"
            };

            // Same identifier "Request", screen name and term as requestMonitorItem, but with no
            // minimum server version.
            RequestMonitorItem requestMonitor = new RequestMonitorItem
            {
                Identifier = "Request",
                ScreenName = "ActivitiesList",
                AnalyticsEvent = "RequestsTapped",
                Caption = "Requests",
                Icon = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request),
                TermId = "17",
                ViewModelType = typeof(IRequestListViewModel)
            };

            // Uses the account-card-info item type but points to the account list view model with
            // identifier "Accounts", unlike accountCardInfo, which opens the card info view.
            AccountCardInfoMonitorItem accountListCardInfo = new AccountCardInfoMonitorItem
            {
                Identifier = "Accounts",
                AnalyticsEvent = "AccountsTapped",
                Caption = "Accounts",
                ScreenName = "Accounts",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Account),
                ViewModelType = typeof(IAccountListViewModel),
                TermId = "9"
            };

            // The project card's items, in this order: requests from 262.2, documents, members,
            // children and accounts.
            List<MonitorItem> projectMonitoredItems = new List<MonitorItem>
            {
                requestMonitorItem,
                documentMonitorItem,
                memberMonitor,
                projectMonitorItem,
                accountListCardInfo
            };

            // The account card's items: info, contacts, requests with no version limit, and the
            // document item shared with the project list.
            List<MonitorItem> accountMonitoredItems = new List<MonitorItem>
            {
                accountCardInfo,
                contactsMonitorItem,
                requestMonitor,
                documentMonitorItem
            };

            List<MonitorItem> teamMonitoredItems = new List<MonitorItem>();
            teamMonitoredItems.Add(team);

            // The project entity is the first entity built with a monitor-item list; the
            // constructor argument carries the list into its card configuration.
            ProjectEntity projectEntity = new ProjectEntity()
            {
                CardConfiguration = new CardConfiguration<IProjectCardViewModel, ProjectCardViewModel, ProjectCardView, ProjectCardViewTablet>(projectMonitoredItems)
            };

            // A one-item list holding the shared team instance, used only by the employee card
            // below.
            List<MonitorItem> teamCardInfoMonitorItems = new List<MonitorItem>();
            teamCardInfoMonitorItems.Add(team);

            AccountEntity accountEntity = new AccountEntity()
            {
                CardConfiguration = new CardConfiguration<IAccountCardViewModel, AccountCardViewModel, AccountCardView, AccountCardViewTablet>(accountMonitoredItems)
            };

            // The contact card gets only its own info item.
            List<MonitorItem> contactCardInfoMonitorItems = new List<MonitorItem>();
            contactCardInfoMonitorItems.Add(contactCardInfo);

            ContactEntity contactEntity = new ContactEntity()
            {
                CardConfiguration = new CardConfiguration<IContactCardViewModel, ContactCardViewModel, ContactCardView, ContactCardViewTablet>(contactCardInfoMonitorItems)
            };

            // The document card has no monitor items and no Tablet-suffixed view.
            DocumentEntity documentEntity = new DocumentEntity()
            {
                CardConfiguration = new CardConfiguration<IDocumentCardViewModel, DocumentCardViewModel, DocumentCardView>()
            };

            // The employee card lists the team item, so the team screen is reachable from an
            // employee.
            EmployeeEntity employeeEntity = new EmployeeEntity()
            {
                CardConfiguration = new CardConfiguration<IEmployeeCardViewModel, EmployeeCardViewModel, EmployeeCardView, EmployeeCardViewTablet>(teamCardInfoMonitorItems)
            };

            // Registration waits until every configuration and list is complete. Each entity
            // object built above is registered once, with the edit-request entity ahead of the
            // request entity.
            container.RegisterEntity(editRequestEntity);
            container.RegisterEntity(requestEntity);
            container.RegisterEntity(timeOffEntity);
            container.RegisterEntity(sickLeaveEntity);
            container.RegisterEntity(hourEntity);
            container.RegisterEntity(employeeEntity);
            container.RegisterEntity(requestAppointmentEntity);
            container.RegisterEntity(accountEntity);
            container.RegisterEntity(contactEntity);
            container.RegisterEntity(documentEntity);
            container.RegisterEntity(projectEntity);

        }
    }
}
