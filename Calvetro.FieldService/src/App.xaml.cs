/*
 * Sets up the Xamarin Forms field service app on top of SynergyApplication: the constructor hands
 * the platform setup and app info to the base class, then loads the XAML part of App. The base
 * class calls the overrides to get UI terms, to fill the DryIoc container, and to get menu badge
 * counts. Registration runs in layers: shared modules first, then this app's data sources,
 * repositories, pages and popups, a replacement inbox view model, and finally card entities whose
 * side menus are built here from monitor items. The badge count reads the conflict table through a
 * data source taken from the global container at call time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DryIoc;
using Calvetro.FieldService.DataModels.Database;
using Calvetro.FieldService.DataSources;
using TorveDor.Account.Helpers;
using TorveDor.Account.Constants;
using TorveDor.Account.Models;
using TorveDor.Account.ViewModels;
using TorveDor.Account.Views;
using CyveTix.App;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using Calvetro.FieldService.Repositories;
using Calvetro.FieldService.ViewModels;
using Calvetro.FieldService.Views;
using Calvetro.FieldService.Helpers;
using CyveTix.Synergy;
using CyveTix.Synergy.Interfaces;
using TorveDor.Account;
using System;
using Xamarin.Forms.Xaml;
using TorveDor.Document;
using TorveDor.Document.Constants;
using TorveDor.Document.Helpers;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using TorveDor.Document.Views;
using TorveDor.Item;
using TorveDor.Item.Constants;
using TorveDor.Item.ViewModels;
using TorveDor.Item.Views;
using TorveDor.Request;
using TorveDor.Request.Constants;
using TorveDor.Request.Helpers;
using TorveDor.Request.Models;
using TorveDor.Request.ViewModels;
using TorveDor.Request.Views;

namespace Calvetro.FieldService
{
    public partial class App : SynergyApplication
    {
        /// <summary>
        /// The base constructor gets the platform setup and a new FieldServiceApplicationInfo
        /// before InitializeComponent loads the resources declared in App's XAML.
        /// </summary>
        public App(PlatformSetup setup) : base(setup, new FieldServiceApplicationInfo())
        {
            InitializeComponent();
        }

        protected override Dictionary<string, string> ProvideTerms()
        {
            // Builds one dictionary in two steps: the field service terms come first, then the
            // ZALREZO call adds to that same instance, which is what gets returned.
            var terms = Helpers.Terms.GetFieldServiceTerms();
            ZALREZOTerms.AddCSFieldServiceTerms(terms);

            return terms;
        }

        /// <summary>
        /// The shared modules are registered before anything else so the app-level lines below can
        /// rely on them, and so the inbox registration can be replaced further down.
        /// </summary>
        protected override void RegisterDependencies(IDependencyRegistrator container)
        {
            //Core
            CoreModule.Register(container);

            // Register Request module
            RequestModule.Register(container);

            // Register Account module
            AccountModule.RegisterBasic(container);

            // Register Document module
            DocumentModule.Register(container);

            // Register Item module
            ItemModule.Register(container);

            //DataSources
            container.Register<IConflictSqlDataSource, ConflictSqlDataSource>();

            //Repositories
            container.Register<IWorkRepository, WorkRepository>();
            // Repositories and view models here use the container's default reuse; only the
            // settings data source below is registered as a singleton.
            container.Register<ISignRepository, SignRepository>();
            container.Register<IFSDocumentRepository, FSDocumentRepository>();
            container.Register<IMasterDataRepository, MasterDataRepository>();

            //ViewModels
            container.RegisterViewModel<IConflictListViewModel, ConflictListViewModel, ConflictListView>();
            // RegisterViewModel ties an interface, its implementation and the view that shows it,
            // so a page can be resolved by the view model interface alone.
            container.RegisterViewModel<IToDoListViewModel, ToDoListViewModel, ToDoListView>();
            container.RegisterViewModel<ISignListViewModel, SignListViewModel, SignListView>();

            // These view models cover previews, signing, history, documents and data
            // synchronization.
            container.RegisterViewModel<IDevicePreviewViewModel, DevicePreviewViewModel, DevicePreviewView>();
            container.RegisterViewModel<ISSRSPreviewViewModel, SSRSPreviewViewModel, SSRSPreviewView>();
            container.RegisterViewModel<ISignCardViewModel, SignCardViewModel, SignCardView>();
            container.RegisterViewModel<ISignFullScreenViewModel, SignFullScreenViewModel, SignFullScreenView>();
            container.RegisterViewModel<IHistoryViewModel, HistoryViewModel, HistoryView>();
            container.RegisterViewModel<IMainCardViewModel, MainCardViewModel, MainCardView>();
            container.RegisterViewModel<IOfflineDocumentsViewModel, OfflineDocumentsViewModel, OfflineDocumentsView>();
            container.RegisterViewModel<IDocumentsViewModel, DocumentsViewModel, DocumentsView>();
            container.RegisterViewModel<ISynchronizeDataViewModel, SynchronizeDataViewModel, SynchronizeDataView>();

            // The ZALREZO hour overview page is registered together with the two repositories it
            // sits beside.
            container.Register<IZALREZOOverviewRepository, ZALREZOOverviewRepository>();
            container.Register<IZALREZOBreakRepository, ZALREZOBreakRepository>();
            container.RegisterViewModel<IZALREZOHourOverviewViewModel, ZALREZOHourOverviewViewModel, ZALREZOHourOverviewView>();

            // Popups use RegisterPopupViewModel rather than RegisterViewModel, with the same
            // interface, implementation and view triple.
            container.RegisterPopupViewModel<IConflictErrorsViewModel, ConflictErrorsViewModel, ConflictErrorsView>();
            container.RegisterPopupViewModel<IItemBrowserViewModel, ItemBrowserViewModel, ItemBrowserView>();
            // The warehouse and serial number browsers both show through GenericBrowserView, so
            // changes to that view affect both popups.
            container.RegisterPopupViewModel<IWarehouseBrowserViewModel, WarehouseBrowserViewModel, GenericBrowserView>();
            container.RegisterPopupViewModel<ISerialNumberBrowserViewModel, SerialNumberBrowserViewModel, GenericBrowserView>();
            container.RegisterPopupViewModel<IProblemBrowserViewModel, ProblemBrowserViewModel, ProblemBrowserView>();
            container.RegisterPopupViewModel<ISolutionBrowserViewModel, SolutionBrowserViewModel, SolutionBrowserView>();
            container.RegisterPopupViewModel<IPartTypeBrowserViewModel, PartTypeBrowserViewModel, PartTypeBrowserView>();
            // The Survey types are written out in full because that namespace has no using
            // directive in this file.
            container.RegisterPopupViewModel<TorveDor.Survey.ViewModels.IEmailBrowserViewModel, TorveDor.Survey.ViewModels.EmailBrowserViewModel, TorveDor.Survey.Views.EmailBrowserView>();
            container.RegisterPopupViewModel<IAddPhotoViewModel, AddPhotoViewModel, AddPhotoView>();
            container.RegisterPopupViewModel<IConfigurationsViewModel, ConfigurationsViewModel, ConfigurationsView>();
            // The field service attachments view model is paired with DocumentAttachmentsView
            // rather than a view of its own.
            container.RegisterPopupViewModel<IFSDocumentAttachmentsViewModel, FSDocumentAttachmentsViewModel, DocumentAttachmentsView>();
            container.RegisterPopupViewModel<IHourTypeBrowserViewModel, HourTypeBrowserViewModel, HourTypeBrowserView>();
            container.RegisterPopupViewModel<IHourLineViewModel, HourLineViewModel, HourLineView>();
            container.RegisterPopupViewModel<IMaterialLineViewModel, MaterialLineViewModel, MaterialLineView>();
            container.RegisterPopupViewModel<IProgressViewModel, ProgressViewModel, ProgressView>();
            container.RegisterPopupViewModel<IEvaluationScoreViewModel, EvaluationScoreViewModel, EvaluationScoreView>();
            // These three go back to full page registration after the popup block.
            container.RegisterViewModel<IConfigurationViewModel, ConfigurationViewModel, ConfigurationView>();
            container.RegisterViewModel<IProblemSolutionViewModel, ProblemSolutionViewModel, ProblemSolutionView>();
            container.RegisterViewModel<IRemarksViewModel, RemarksViewModel, RemarksView>();

            // Removes the IInboxViewModel registration made by an earlier module. Without it the
            // container would hold two default registrations for the interface, and
            // FSInboxViewModel would not be the one that resolves.
            container.Unregister<IInboxViewModel>();
            container.RegisterViewModel<IInboxViewModel, FSInboxViewModel, InboxView>();

            //Settings
            container.Register<IFieldServiceSettingsDataSource, FieldServiceSettingsDataSource>(Reuse.Singleton);

            // Each monitor item pairs a side menu entry with an identifier, analytics event,
            // screen name, caption, icon, term id and the view model interface to open.
            var accountCardInfoMonitorItem = new AccountCardInfoMonitorItem
            {
                Identifier = "AccountCardInfo",
                AnalyticsEvent = "AccountCardInfoTapped",
                Caption = "Info",
                ScreenName = "AccountCardInfo",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Account),
                ViewModelType = typeof(IAccountCardInfoViewModel),
                TermId = "4637"
            };

            // Takes its icon from AccountIcons, as the info item does, but uses the contact person
            // glyph.
            var contactsMonitorItem = new ContactsMonitorItem
            {
                Identifier = "Contact",
                AnalyticsEvent = "ContactsTapped",
                ScreenName = "Contacts",
                Caption = "Contacts",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.ContactPerson),
                TermId = "291",
                ViewModelType = typeof(IContactListViewModel),
            };

            var requestMonitorItem = new RequestMonitorItem
            {
                Identifier = "Request",
                ScreenName = "ActivitiesList",
                AnalyticsEvent = "RequestsTapped",
                Caption = "Requests",
                Icon = SvgIconLoader.GetStream(typeof(RequestIcons), RequestIcons.Request),
                TermId = "17",
                ViewModelType = typeof(IRequestListViewModel)
            };

            // Only the documents entry sets HideAddButton to true.
            var documentMonitorItem = new DocumentMonitorItem
            {
                Identifier = "Document",
                AnalyticsEvent = "DocumentsTapped",
                ScreenName = "Documents",
                Caption = "Documents",
                Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document),
                TermId = "8550",
                HideAddButton = true,
                ViewModelType = typeof(IDocumentListViewModel)
            };

            // Reuses the same Account icon as the account info item, so both entries show the same
            // glyph.
            var personLinksMonitorItem = new PersonLinksMonitorItem
            {
                Identifier = "PersonLinks",
                AnalyticsEvent = "PersonLinksTapped",
                Caption = "Links",
                ScreenName = "PersonLinks",
                Icon = SvgIconLoader.GetStream(typeof(AccountIcons), AccountIcons.Account),
                ViewModelType = typeof(IPersonLinksViewModel),
                TermId = "8731"
            };

            // Loads the icon with the single-argument GetStream overload from CoreIcons instead of
            // passing an icon class type. Its term id matches the contact social item below.
            var accountCardSocialMonitorItem = new AccountCardSocialMonitorItem
            {
                Identifier = "AccountCardSocial",
                AnalyticsEvent = "AccountCardSocialTapped",
                Caption = "Social",
                ScreenName = "AccountCardSocial",
                Icon = SvgIconLoader.GetStream(CoreIcons.ExternalLink),
                ViewModelType = typeof(IAccountCardSocialViewModel),
                TermId = "41543"
            };

            // Sets the order of the account card's side menu. Person links is built before social
            // but is placed after it here.
            var accountMenuItems = new List<MonitorItem>
                {
                    accountCardInfoMonitorItem,
                    contactsMonitorItem,
                    requestMonitorItem,
                    documentMonitorItem,
                    accountCardSocialMonitorItem,
                    personLinksMonitorItem
                };

            // Has the same caption and term id as the account social item, but points to the
            // contact social view model.
            var contactCardSocialMonitorItem = new ContactCardSocialMonitorItem
            {
                Identifier = "ContactCardSocial",
                AnalyticsEvent = "ContactCardSocialTapped",
                Caption = "Social",
                ScreenName = "ContactCardSocial",
                Icon = SvgIconLoader.GetStream(CoreIcons.ExternalLink),
                ViewModelType = typeof(IContactCardSocialViewModel),
                TermId = "41543"
            };

            // Uses the CircleInfo core icon, while the account info item uses the Account icon;
            // both share the same term id.
            var contactCardInfoMonitorItem = new ContactCardInfoMonitorItem
            {
                Identifier = "ContactCardInfo",
                AnalyticsEvent = "ContactCardInfoTapped",
                Caption = "Info",
                ScreenName = "ContactCardInfo",
                Icon = SvgIconLoader.GetStream(CoreIcons.CircleInfo),
                ViewModelType = typeof(IContactCardInfoViewModel),
                TermId = "4637"
            };

            // The contact card menu holds only two entries: info, then social.
            var contactMenuItems = new List<MonitorItem>
                {
                    contactCardInfoMonitorItem,
                    contactCardSocialMonitorItem
                };

            // A null menu list is passed for every card that has no side menu; here only the
            // account and contact cards get one.
            var itemEntity = new ItemEntity
            {
                CardConfiguration = new CardConfiguration<IItemCardViewModel, ItemCardViewModel, ItemCardView, ItemCardView>(null)
            };

            // The fourth type argument is the separate tablet view. Item and document repeat the
            // phone view in that slot instead.
            var accountEntity = new AccountEntity
            {
                CardConfiguration = new CardConfiguration<IAccountCardViewModel, AccountCardViewModel, AccountCardView, AccountCardViewTablet>(accountMenuItems)
            };

            var contactEntity = new ContactEntity
            {
                CardConfiguration = new CardConfiguration<IContactCardViewModel, ContactCardViewModel, ContactCardView, ContactCardViewTablet>(contactMenuItems)
            };

            var requestEntity = new RequestEntity
            {
                CardConfiguration = new CardConfiguration<IActivityCardViewModel, ActivityCardViewModel, ActivityCardView, ActivityCardViewTablet>(null)
            };

            var appointmentEntity = new AppointmentEntity
            {
                CardConfiguration = new CardConfiguration<IAppointmentCardViewModel, AppointmentCardViewModel, AppointmentCardView, AppointmentCardViewTablet>(null)
            };

            var editRequestEntity = new EditRequestEntity
            {
                CardConfiguration = new CardConfiguration<IRequestCardEditViewModel, RequestCardEditViewModel, RequestCardEditView, RequestCardEditViewTablet>(null)
            };

            // The document card uses the field service view model and view, each passed in both
            // view slots.
            var documentEntity = new DocumentEntity
            {
                CardConfiguration = new CardConfiguration<IFSDocumentCardViewModel, FSDocumentCardViewModel, FSDocumentCardView, FSDocumentCardView>(null)
            };

            // The entities are registered only after their card configurations and menus are fully
            // built.
            container.RegisterEntity(itemEntity);
            container.RegisterEntity(accountEntity);
            container.RegisterEntity(contactEntity);
            container.RegisterEntity(requestEntity);
            container.RegisterEntity(appointmentEntity);
            container.RegisterEntity(editRequestEntity);
            container.RegisterEntity(documentEntity);
        }

        /// <summary>
        /// The identifier is not used, so every menu entry that asks gets the same number: the
        /// count of conflict rows.
        /// </summary>
        public override async Task<int> GetMenuCounter(string identifier)
        {
            // Resolved from the static container on every call instead of being injected, so it
            // picks up whatever is registered at that moment.
            var conflictSqlDataSource = IoC.Container.Resolve<IConflictSqlDataSource>();

            if (conflictSqlDataSource != null)
            {
                // Loads every column of every row in DBTodoItem and counts them on the client; for
                // example, three stored rows give a result of 3.
                var conflictItems = await conflictSqlDataSource.Connection.QueryAsync<DBTodoItem>("SELECT * FROM DBTodoItem");

                // Guards against a null result before reading Count.
                if (conflictItems != null)
                {
                    return conflictItems.Count;
                }
            }

            // Returned when there is no data source or the query gives back null.
            return 0;
        }
    }
}
