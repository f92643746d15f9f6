/*
 * Reads the contacts attached to an opportunity, either as pages of 20 sorted by full name or as
 * the single main contact. Every query is limited to rows of type "A" for the given opportunity.
 * The paged calls keep a cursor from the data source between a first-page call and the next-page
 * calls that follow it. Returned rows are mapped to contact list items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.Helpers;
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories;
using TorveDor.Account.Models.Contacts;

namespace Calvetro.Synergy.Repositories
{
    public class SynergyContactRepository : BaseRepository, ISynergyContactRepository
    {
        #region Fields

        /// <summary>
        /// Cursor from the last paged fetch. It is read only by next-page calls and replaced after
        /// every paged fetch.
        /// </summary>
        string _skipToken;
        readonly ISynergyDataSource _synergyDataSource;

        #endregion

        #region Constructors

        public SynergyContactRepository(ISynergyDataSource dataSource)
        {
            _synergyDataSource = dataSource;
        }

        #endregion

        #region ISynergyContactRepository Implementation

        public async Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId);
        }

        public async Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId, true);
        }

        public async Task<ContactListItem> GetMainOpportunityContact(int opportunityId)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters = new List<IFilter> { new IntegerFilter("OpportunityID", opportunityId), new StringFilter("and", "Type", "A"), new BoolFilter("and", "MainContact", true) }
            };

            var data = await _synergyDataSource.GetListAsync<OpportunityContactListItemData>(eb.Build(), CancellationTokenSource.Token);
            // FirstOrDefault yields null when no main contact matches.
            return ConvertToContactListFromData(data).FirstOrDefault();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A first-page call sends no cursor and so starts over. A next-page call with no stored
        /// cursor returns an empty list without fetching.
        /// </summary>
        async Task<List<ContactListItem>> GetOpportunityContacts(int opportunityId, bool isNext = false)
        {
            var eb = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters = new List<IFilter> { new IntegerFilter("OpportunityID", opportunityId), new StringFilter("and", "Type", "A") },
                OrderBy = "ContactFullName"
            };

            eb.Top = 20;
            if (isNext)
            {
                if (string.IsNullOrEmpty(_skipToken))
                    return new List<ContactListItem>();
                eb.SkipToken = _skipToken;
            }

            var data = await _synergyDataSource.GetListAsync<OpportunityContactListItemData>(eb.Build(), CancellationTokenSource.Token);
            // The cursor is replaced even when the response carries none, which ends paging for
            // the following next-page call.
            _skipToken = _synergyDataSource.SkipToken;

            return ConvertToContactListFromData(data);
        }

        #endregion

        #region Conversion Methods

        List<ContactListItem> ConvertToContactListFromData(List<OpportunityContactListItemData> data)
        {
            var model = new List<ContactListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    var contact = new ContactListItem
                    {
                        Id = item.ContactID,
                        FullName = item.ContactFullName,
                        PersonId = item.PersonID,
                        JobDescription = item.RoleDescription,
                        RoleDescription = item.RoleDescription,
                        IsMain = item.MainContact
                    };
                    model.Add(contact);
                }
            }

            return model;
        }

        #endregion
    }
}
