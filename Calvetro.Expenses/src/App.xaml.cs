/*
 * Configures the expenses app on top of SynergyApplication. The constructor hands the platform
 * setup and an ExpensesApplicationInfo to the base, then loads the app's XAML.
 * RegisterDependencies first registers the core, basic account, employee, expense and request
 * modules. It then builds monitor-item lists, wraps them in card configurations for five entities
 * and registers those entities with the same registrator. Terms come from Terms.GetSynergyTerms,
 * and menu counters are fixed at zero.
 */
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.Synergy;
using Calvetro.Expenses.Helpers;
using TorveDor.Account;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using TorveDor.Account.ViewModels;
using TorveDor.Account.Views;
using TorveDor.Employee;
using TorveDor.Employee.Constants;
using TorveDor.Employee.Models;
using TorveDor.Employee.ViewModels;
using TorveDor.Employee.Views;
using TorveDor.Expense;
using TorveDor.Expense.ViewModels;
using TorveDor.Expense.Views;
using TorveDor.Request;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace Calvetro.Expenses
{
    public partial class App : SynergyApplication
    {
        /// <summary>
        /// The base class receives a new ExpensesApplicationInfo on each construction; the caller
        /// supplies only the platform setup.
        /// </summary>
        public App(PlatformSetup setup) : base(setup, new ExpensesApplicationInfo())
        {
            // Loads the resources and markup declared in App.xaml.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the term dictionary built by Terms.GetSynergyTerms.
        /// </summary>
        protected override Dictionary<string, string> ProvideTerms()
        {
            return Terms.GetSynergyTerms();
        }

        protected override void RegisterDependencies(IDependencyRegistrator registrator)
        {
            // All module registrations complete before any entity below is created or registered.
            CoreModule.Register(registrator);
            AccountModule.RegisterBasic(registrator);
            EmployeeModule.Register(registrator);
            ExpenseModule.Register(registrator);
            RequestModule.Register(registrator);

            // The employee card gets a single Team item. Its icon stream is loaded through the
            // EmployeeIcons type rather than from CoreIcons.
            List<MonitorItem> employeeMonitorItems = new List<MonitorItem>
            {
                new TeamMonitorItem
                {
                    // Identifier, AnalyticsEvent, Caption and ScreenName are set per item. Here
                    // they share the same text apart from the "Tapped" suffix on the event.
                    Identifier = "Team",
                    AnalyticsEvent = "TeamTapped",
                    Caption = "Team",
                    ScreenName = "Team",
                    Icon = SvgIconLoader.GetStream(typeof(EmployeeIcons), EmployeeIcons.Team),
                    ViewModelType = typeof(ITeamViewModel),
                    TermId = "37846"
                }
            };

            // The contact card has two items, Info and Social. They reuse the same icons and
            // TermId values as the matching items on the account card below.
            List<MonitorItem> contactMonitorItems = new List<MonitorItem>
            {
                new ContactCardInfoMonitorItem
                {
                    // Info and Social items on both cards get their icons from CoreIcons.
                    Identifier = "ContactCardInfo",
                    AnalyticsEvent = "ContactCardInfoTapped",
                    Caption = "Info",
                    ScreenName = "ContactCardInfo",
                    Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                    ViewModelType = typeof(IContactCardInfoViewModel),
                    TermId = "4637"
                },
                new ContactCardSocialMonitorItem
                {
                    Identifier = "ContactCardSocial",
                    AnalyticsEvent = "ContactCardSocialTapped",
                    Caption = "Social",
                    ScreenName = "ContactCardSocial",
                    Icon = SvgIconLoader.GetStream(CoreIcons.ExternalLink),
                    ViewModelType = typeof(IContactCardSocialViewModel),
                    TermId = "41543"
                }
            };

            // The account card lists three items in the order Info, Contacts, Social. The Contacts
            // item breaks the naming pattern: its Identifier is "Contact", while its ScreenName is
            // "Contacts" and its AnalyticsEvent is "ContactsTapped".
            List<MonitorItem> accountCardMonitorItems = new List<MonitorItem>
            {
                new AccountCardInfoMonitorItem
                {
                    // Each item ties a view model interface type to the card, so that type must be
                    // resolvable once the modules above are registered.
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
                new AccountCardSocialMonitorItem
                {
                    Identifier = "AccountCardSocial",
                    AnalyticsEvent = "AccountCardSocialTapped",
                    Caption = "Social",
                    ScreenName = "AccountCardSocial",
                    Icon = SvgIconLoader.GetStream(CoreIcons.ExternalLink),
                    ViewModelType = typeof(IAccountCardSocialViewModel),
                    TermId = "41543"
                }
            };

            // CardConfiguration takes four type arguments: the view model interface, its class, a
            // card view and a second card view named for tablets. Its constructor argument is the
            // card's item list.
            var contactEntity = new ContactEntity
            {
                CardConfiguration = new CardConfiguration<IContactCardViewModel, ContactCardViewModel, ContactCardView, ContactCardViewTablet>(contactMonitorItems)
            };

            var accountEntity = new AccountEntity
            {
                CardConfiguration = new CardConfiguration<IAccountCardViewModel, AccountCardViewModel, AccountCardViewSimple, AccountCardViewSimpleTablet>(accountCardMonitorItems)
            };

            var employeeEntity = new EmployeeEntity
            {
                CardConfiguration = new CardConfiguration<IEmployeeCardViewModel, EmployeeCardViewModel, EmployeeCardView, EmployeeCardViewTablet>(employeeMonitorItems)
            };

            // Request entities use the activity card types and pass null instead of an item list.
            var requestEntity = new RequestEntity
            {
                CardConfiguration = new CardConfiguration<IActivityCardViewModel, ActivityCardViewModel, ActivityCardView, ActivityCardViewTablet>(null)
            };

            // Expense entities use the three-type-argument form, with no tablet-named view, and
            // also pass a null item list.
            var expenseEntity = new ExpenseEntity
            {
                CardConfiguration = new CardConfiguration<IExpenseClaimViewModel, ExpenseClaimViewModel, ExpenseClaimView>(null)
            };

            // Each entity is registered after its card configuration is set.
            registrator.RegisterEntity(contactEntity);
            registrator.RegisterEntity(accountEntity);
            registrator.RegisterEntity(employeeEntity);
            registrator.RegisterEntity(requestEntity);
            registrator.RegisterEntity(expenseEntity);

        }

        /// <summary>
        /// Returns zero for every identifier and never awaits anything.
        /// </summary>
        public override async Task<int> GetMenuCounter(string identifier)
        {
            return 0;
        }
    }
}
