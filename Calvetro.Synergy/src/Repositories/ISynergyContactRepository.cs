/*
 * Declares asynchronous contact lookups for one opportunity id: a contact list, a GetNext
 * counterpart taking the same argument, and the single main contact.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveTix.Repositories;
using TorveDor.Account.Models.Contacts;

namespace Calvetro.Synergy.Repositories
{
    public interface ISynergyContactRepository: IBaseRepository
    {
        Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId);
        Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId);
        Task<ContactListItem> GetMainOpportunityContact(int opportunityId);
    }
}
