using CyveTix.Repositories;
using TorveDor.Account.Models.Contacts;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorveDor.Opportunity.Repositories
{
    /// <summary>
    /// Interface based on the Opportunity DataSource
    /// </summary>
    public interface IOpportunityContactRepository : IBaseRepository
    {
        /// <summary>
        ///  Gets a list containing all OpportunityContacts for the provided DataSource.
        /// </summary>
        Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId);
        /// <summary>
        /// Returns the page that follows the last contacts fetch for the same opportunity, so it is
        /// meant to be called after GetOpportunityContactsAsync.
        /// </summary>
        Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId);
        /// <summary>
        ///  Gets the main contact of an opportunity via the provided DataSource.
        /// </summary>
        Task<ContactListItem> GetMainOpportunityContact(int opportunityId);
    }
}
