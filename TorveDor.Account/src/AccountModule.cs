/*
 * Registers the account module's services with the dependency registrator: a settings data source,
 * repositories, the chat attachment handler, and popup and page view models paired with their
 * views. RegisterBasic runs Register in simple mode, which leaves out the nearby repository and
 * the edit, nearby and pin-point screens. Register only records registrations, so it must run
 * before anything resolves these interfaces, as AccountChatHandler does with
 * IAccountBrowserViewModel.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using TorveDor.Account.DataSources;
using TorveDor.Account.Repositories;
using TorveDor.Account.ViewModels;
using TorveDor.Account.Views;

namespace TorveDor.Account
{
    public static class AccountModule
    {
        /// <summary>
        /// Same as Register(registrator, true): browsing and card screens without the editing and
        /// location features.
        /// </summary>
        public static void RegisterBasic(IDependencyRegistrator registrator)
            => Register(registrator, true);
        

        /// <summary>
        /// simple defaults to false, so a bare Register call performs the full registration.
        /// Everything above the if block runs in both modes.
        /// </summary>
        public static void Register(IDependencyRegistrator registrator, bool simple = false)
        {
            // Settings
            registrator.Register<IAccountSettingsDataSource, AccountSettingsDataSource>();
            
            // Repositories
            registrator.Register<IAccountRepository, AccountRepository>();
            registrator.Register<IContactRepository, ContactRepository>();
            
            // Chat
            registrator.Register<IChatEntityHandler, AccountChatHandler>();

            // PopupViewModels
            registrator.RegisterPopupViewModel<IAccountBrowserViewModel, AccountBrowserViewModel, AccountBrowserView>();
            registrator.RegisterPopupViewModel<ICountryStateBrowserViewModel, CountryStateBrowserViewModel, CountryStateBrowserView>();
            registrator.RegisterPopupViewModel<ICountryBrowserViewModel, CountryBrowserViewModel, CountryBrowserView>();

            // ViewModels
            registrator.RegisterViewModel<IAccountCardInfoViewModel, AccountCardInfoViewModel, AccountCardInfoView>();
            registrator.RegisterViewModel<IAccountCardFinanceViewmodel, AccountCardFinanceViewmodel, AccountCardFinanceView>();
            registrator.RegisterViewModel<IAccountCardMarketingViewModel, AccountCardMarketingViewModel, AccountCardMarketingView>();
            registrator.RegisterViewModel<IAccountCardRelationsViewModel, AccountCardRelationsViewModel, AccountCardRelationsView>();
            registrator.RegisterViewModel<IAccountCardRemarksViewModel, AccountCardRemarksViewModel, AccountCardRemarksView>();
            registrator.RegisterViewModel<IAccountCardFreeFieldsViewModel, AccountCardFreeFieldsViewModel, AccountCardFreeFieldsView>();
            registrator.RegisterViewModel<IAccountCardSocialViewModel, AccountCardSocialViewModel, AccountCardSocialView>();
            registrator.RegisterViewModel<IAccountListViewModel, AccountListViewModel, AccountListView>();
            registrator.RegisterViewModel<IAccountTypeListViewModel, AccountTypeListViewModel, AccountTypeListView>();
            // IAccountDataSource uses plain Register and is not paired with a view.
            registrator.Register<IAccountDataSource, AccountDataSource>();
            registrator.RegisterViewModel<IContactListViewModel, ContactListViewModel, ContactListView>();
            registrator.RegisterPopupViewModel<IAddressListViewModel, AddressListViewModel, AddressListView>();
            registrator.RegisterViewModel<IContactCardInfoViewModel, ContactCardInfoViewModel, ContactCardInfoView>();
            registrator.RegisterViewModel<IContactCardSocialViewModel, ContactCardSocialViewModel, ContactCardSocialView>();
            registrator.RegisterViewModel<IPersonLinksViewModel, PersonLinksViewModel, PersonLinksView>();

            // Only the full mode adds these. In basic mode this module registers nothing for
            // INearbyRepository or for the edit, nearby and pin-point view models.
            if (!simple)
            {
                registrator.Register<INearbyRepository, NearbyRepository>();
                registrator.RegisterViewModel<IEditContactViewModel, EditContactViewModel, EditContactView>();
                registrator.RegisterViewModel<IEditAccountViewModel, EditAccountViewModel, EditAccountView>();
                registrator.RegisterViewModel<IEditAccountDetailsViewModel, EditAccountDetailsViewModel, EditAccountDetailsView>();
                registrator.RegisterViewModel<INearbyViewModel, NearbyViewModel, NearbyView>();
                registrator.RegisterViewModel<IPinPointListViewModel, PinPointListViewModel, PinPointListView>();
            }
        }
    }
}
