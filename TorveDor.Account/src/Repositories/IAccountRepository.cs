/*
 * Declares the asynchronous contract for account data: list and search queries, each paired with a
 * Next twin taking matching arguments, lookup lists for account types, countries and states, plus
 * loading, opening, saving and updating single accounts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveTix.App.Models;
using CyveTix.Repositories;
using CyveTix.Synergy.DataModels;
using CyveTix.Synergy.Repositories;
using TorveDor.Account.Accounts;
using TorveDor.Account.Models.Accounts;

namespace TorveDor.Account.Repositories
{
    using Account = TorveDor.Account.Accounts.Account;

    public interface IAccountRepository : IBaseRepository, IEntityRepository
    {
        Task<List<AccountListItem>> GetRecentAccounts();
        Task<List<AccountListItem>> GetNextRecentAccounts();

        /// <summary>
        /// activeOnly defaults to false when omitted, and SearchNextAccounts declares the same
        /// default.
        /// </summary>
        Task<List<AccountListItem>> SearchAccounts(string query, bool isMy, bool activeOnly = false);
        Task<List<AccountListItem>> SearchNextAccounts(string query, bool isMy, bool activeOnly = false);

        Task<List<PersonLink>> GetPersonLinks(Guid personId);

        Task<Account> SaveAccount(Account account, bool isNew);

        Task<List<AccountListItem>> GetProjectAccounts(string projectNumber, bool isNext);

        Task<List<AccountType>> GetAccountTypes();

        Task<List<Country>> GetCountries();
        Task<List<Country>> SearchCountries(string searchTerm);

        Task<List<CountryState>> GetCountryStates(string countryCode);
        Task<List<CountryState>> SearchCountryStates(string countryCode, string searchTerm);

        /// <summary>
        /// accountId is nullable here, unlike GetAccount's plain Guid.
        /// </summary>
        Task<Account> DoAction(Guid? accountId, string accountType, string name, IEnumerable<IAccountProperty> properties, List<Address> addresses);

        /// <summary>
        /// Synchronous, returning bool directly rather than a Task.
        /// </summary>
        bool CanEditAccounts();

        Task<GenericBrowserResult> GetBrowserData(IEntityProperty prop, object type, object id, string search);
        /// <summary>
        /// Unlike GetBrowserData, the Next call also takes an int sessionId.
        /// </summary>
        Task<GenericBrowserResult> GetNextBrowserData(IEntityProperty prop, object type, object id, int sessionId, string search);

        Task<List<ExternalReference>> GetExternalReferences(string entityType, Guid id);

        Task<Account> OpenNew(string accountType);
        Task<Account> GetAccount(Guid accountId);

        Task<Account> UploadRemarks(Guid accountId, string remarkData, AccountProperty<Guid?> remarksProperty);

        void RegisterAccountOpened(string id);
    }
}
