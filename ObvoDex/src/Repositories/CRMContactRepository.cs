/*
 * Loads an opportunity's type "A" contacts from the Synergy data source and maps each record to a
 * ContactListItem. Lists come in pages of 20 sorted by full name. Each page call stores the data
 * source's skip token on this instance, and the next-page call sends it back, so it continues from
 * whichever page this instance fetched last. The main-contact lookup adds a MainContact filter and
 * does not touch the stored token.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Account.Models.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObvoDex.Repositories
{
    public class CRMContactRepository : BaseRepository, ICRMContactRepository
    {
        //Paging - these tell the repository there are more records that can be fetched
        private string _skipToken;
        private readonly ISynergyDataSource _synergyDataSource;

        public CRMContactRepository(ISynergyDataSource dataSource)
        {
            _synergyDataSource = dataSource;
        }

        public async Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId);
        }

        /// <summary>
        /// Call the first-page method before this one; until then the stored skip token is unset.
        /// </summary>
        public async Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId, true);
        }

        /// <summary>
        /// Returns null when nothing matches, because the converter turns null or empty data into
        /// an empty list.
        /// </summary>
        public async Task<ContactListItem> GetMainOpportunityContact(int opportunityId)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters = new List<IFilter>()
                {
                    new IntegerFilter("OpportunityID", opportunityId),
                    new StringFilter("and", "Type", "A"),
                    new BoolFilter("and", "MainContact", true)
                },
            };

            // Unlike the paged lookup, this leaves _skipToken as it is, so a paging sequence in
            // progress is not disturbed.
            var result = await _synergyDataSource.GetListAsync<OpportunityContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return ConvertToContactListFromData(result).FirstOrDefault();
        }

        private async Task<List<ContactListItem>> GetOpportunityContacts(int opportunityId, bool isNext = false)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters = new List<IFilter>()
                {
                    new IntegerFilter("OpportunityID", opportunityId),
                    new StringFilter("and", "Type", "A"),
                },
                 OrderBy = "ContactFullName",
                Top = 20
            };

            // A first-page request sends no skip token, so the service starts from the beginning
            // of the sorted list.
            if (isNext)
            {
                endpointBuilder.SkipToken = _skipToken;
            }

            var result = await _synergyDataSource.GetListAsync<OpportunityContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);
            // Read right after the fetch so the token belongs to this response; each page call
            // overwrites it.
            _skipToken = _synergyDataSource.SkipToken;
            return ConvertToContactListFromData(result);
        }

        /// <summary>
        /// A null result gives an empty list rather than null, so callers can enumerate or call
        /// FirstOrDefault safely.
        /// </summary>
        private List<ContactListItem> ConvertToContactListFromData(List<OpportunityContactListItemData> data)
        {
            List<ContactListItem> contactItems = new List<ContactListItem>();

            if (data != null)
            {
                foreach (var item in data)
                {
                    ContactListItem contactItem = new ContactListItem()
                    {
                        Id = item.ContactID,
                        FullName = item.ContactFullName,
                        PersonId = item.PersonID,
                        JobDescription = item.RoleDescription,
                        RoleDescription = item.RoleDescription,
                        IsMain = item.MainContact
                    };

                    contactItems.Add(contactItem);
                }
            }

            return contactItems;
        }        

        /// <summary>
        /// The explicit interface member forwards to the base class's Cancel, which the shared
        /// CancellationTokenSource.Token is tied to.
        /// </summary>
        void IBaseRepository.Cancel()
        {
            base.Cancel();
        }
    }
}
