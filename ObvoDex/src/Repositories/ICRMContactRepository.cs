/*
 * Declares asynchronous contact lookups by opportunity id: a contact list, its Next counterpart
 * with the same argument, and one main contact.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TorveDor.Account.Models.Contacts;
using CyveTix.Repositories;

namespace ObvoDex.Repositories
{
    public interface ICRMContactRepository : IBaseRepository
    {
        Task<List<ContactListItem>> GetOpportunityContactsAsync(
            int opportunityId);

        Task<List<ContactListItem>> GetNextOpportunityContactsAsync(
            int opportunityId);

        Task <ContactListItem> GetMainOpportunityContact(int opportunityId);
    }
}
