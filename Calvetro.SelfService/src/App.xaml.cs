using System.Collections.Generic;
using System.Threading.Tasks;
using Calvetro.SelfService.Repositories;
using Calvetro.SelfService.ViewModels;
using Calvetro.SelfService.Views;
using CyveTix.App;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy;
using DryIoc;
using TorveDor.Absence;
using TorveDor.Absence.ViewModels;
using TorveDor.Absence.Views;
using TorveDor.Document;
using TorveDor.Document.ViewModels;
using TorveDor.Document.Views;
using TorveDor.Employee;
using TorveDor.Employee.Constants;
using TorveDor.Employee.Models;
using TorveDor.Employee.ViewModels;
using TorveDor.Employee.Views;
using TorveDor.Request;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using TorveDor.Social;

namespace Calvetro.SelfService
{
    public partial class App : SynergyApplication
    {
        /// <summary>
        /// Passes the self-service application info (identity, HR settings, menu) to the base
        /// application along with the platform setup.
        /// </summary>
        public App(PlatformSetup setup) : base(setup, new SelfServiceApplicationInfo())
        {
            InitializeComponent();
        }

        /// <summary>
        /// Merges the term tables of the modules the menu uses. A term id found in more than one
        /// table keeps the value of the table merged last.
        /// </summary>
        protected override Dictionary<string, string> ProvideTerms()
        {
            var terms = TorveDor.Request.Helpers.Terms.GetRequestTerms();
            var tables = new[]
            {
                TorveDor.Employee.Helpers.Terms.GetEmployeeTerms(),
                TorveDor.Document.Helpers.Terms.GetDocumentTerms(),
                TorveDor.Social.Helpers.Terms.GetSocialTerms(),
            };
            foreach (var table in tables)
            {
                foreach (var item in table)
                {
                    terms[item.Key] = item.Value;
                }
            }
            return terms;
        }

        /// <summary>
        /// Only the Workflow entry has an unread counter: the number of unread inbox requests.
        /// Every other entry gets 0.
        /// </summary>
        public override async Task<int> GetMenuCounter(string identifier)
        {
            if (identifier != "Workflow")
            {
                return 0;
            }
            var requestRepository = IoC.Container.Resolve<IRequestRepository>(IfUnresolved.ReturnDefault);
            return requestRepository == null ? 0 : await requestRepository.GetUnreadCount();
        }

        /// <summary>
        /// Registers core and the modules the menu opens (Request with its inbox and the
        /// ICalendarCache that BuildMenu resolves, Absence, Employee, Social, Document), then the
        /// app's own payroll and personal-files screens and the entity cards of those modules.
        /// </summary>
        protected override void RegisterDependencies(IDependencyRegistrator container)
        {
            CoreModule.Register(container);
            RequestModule.Register(container);
            AbsenceModule.Register(container);
            EmployeeModule.Register(container);
            SocialModule.Register(container);
            DocumentModule.Register(container);

            // The app's own screens: salary slips and personal files.
            container.Register<IESSDocumentRepository, ESSDocumentRepository>();
            container.RegisterViewModel<IPayrollListViewModel, PayrollListViewModel, PayrollListView>();
            container.RegisterViewModel<IPersonalFilesViewModel, PersonalFilesViewModel, PersonalFilesView>();

            // The employee card shows the employee's team.
            var teamMonitorItem = new TeamMonitorItem
            {
                Identifier = "Team",
                AnalyticsEvent = "TeamTapped",
                Caption = "Team",
                ScreenName = "Team",
                Icon = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Team),
                ViewModelType = typeof(ITeamViewModel),
                TermId = "37846"
            };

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
            container.RegisterEntity(new TimeOffEntity
            {
                CardConfiguration = new CardConfiguration<ITimeOffCardViewModel, TimeOffCardViewModel, TimeOffCardView>()
            });
            container.RegisterEntity(new SickLeaveEntity
            {
                CardConfiguration = new CardConfiguration<ISickLeaveCardViewModel, SickLeaveCardViewModel, SickLeaveCardView>()
            });
            container.RegisterEntity(new EmployeeEntity
            {
                CardConfiguration = new CardConfiguration<IEmployeeCardViewModel, EmployeeCardViewModel, EmployeeCardView, EmployeeCardViewTablet>(new List<MonitorItem> { teamMonitorItem })
            });
            container.RegisterEntity(new DocumentEntity
            {
                CardConfiguration = new CardConfiguration<IDocumentCardViewModel, DocumentCardViewModel, DocumentCardView>()
            });
        }
    }
}
