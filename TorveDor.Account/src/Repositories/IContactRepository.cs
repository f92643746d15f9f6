/*
 * Declares the asynchronous contract for contact data: account, recent, search and opportunity
 * contact lists, each with a Next twin, plus titles and single-contact load and save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveTix.Repositories;
using TorveDor.Account.Models.Contacts;

namespace TorveDor.Account.Repositories
{
    /// <summary>
    /// Extends only IBaseRepository, not IEntityRepository as the account repository does.
    /// </summary>
    public interface IContactRepository : IBaseRepository
    {
        Task<List<ContactListItem>> GetAccountContacts(Guid accountId);
        Task<List<ContactListItem>> GetNextAccountContacts(Guid accountId);
        Task<List<ContactListItem>> GetRecentContacts();
        Task<List<ContactListItem>> GetNextRecentContacts();
        /// <summary>
        /// accountId is nullable, so a search need not be tied to one account.
        /// </summary>
        Task<List<ContactListItem>> SearchContacts(string query, bool isMy, Guid? accountId);
        Task<List<ContactListItem>> SearchNextContacts(string query, bool isMy, Guid? accountId);

        Task<Contact> SaveContact(Contact contact);

        Task<List<TitleListItem>> GetTitles();

        Task<Contact> GetContact(Guid id);

        /// <summary>
        /// Takes a Guid, whereas the account counterpart takes a string id.
        /// </summary>
        void RegisterContactOpened(Guid id);

        /// <summary>
        /// Opportunities are identified by int, while accounts and contacts use Guid.
        /// </summary>
        Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId);
        Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId);

        Task<ContactListItem> GetMainOpportunityContact(int opportunityId);
    }
}
