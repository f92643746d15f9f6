/*
 * Reads the contacts linked to an opportunity from a REST endpoint and maps them to
 * ContactListItem. The paged list keeps its position in _skipToken. GetOpportunityContactsAsync
 * loads the first page of 20 and stores the token the data source reports, and
 * GetNextOpportunityContactsAsync continues from it. The first call therefore has to come before
 * any next call, and one instance follows one list at a time. GetMainOpportunityContact is a
 * separate query that leaves the token alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Helpers;
using CyveTix.Repositories;
using TorveDor.Account.Models;
using TorveDor.Account.Models.Contacts;
using TorveDor.Opportunity.Models;

namespace TorveDor.Opportunity.Repositories
{
    public class OpportunityContactRepository : BaseRepository, IOpportunityContactRepository
    {
        /// <summary>
        /// Overwritten after every page load; null or empty means there is no further page to
        /// fetch.
        /// </summary>
        private string _skipToken;
        private readonly ISynergyDataSource _synergyDataSource;

        public OpportunityContactRepository(ISynergyDataSource dataSource)
        {
            _synergyDataSource = dataSource;
        }
        
        public async Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId, false);
        }

        public async Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId, true);
        }

        public async Task<ContactListItem> GetMainOpportunityContact(int opportunityId)
        {
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("OpportunityID", opportunityId),
                    new StringFilter("and", "Type","A"),
                    new BoolFilter("and", "MainContact",true)
                }
            };
            
            // The token from the base class's CancellationTokenSource is passed so the request can
            // be cancelled.
            var data = await _synergyDataSource.GetListAsync<OpportunityContactListItemData>(builder.Build(), CancellationTokenSource.Token);

            // No row gives null; with several main contacts the first row returned is used.
            return ConvertToContactListFromData(data).FirstOrDefault();
        }

        private async Task<List<ContactListItem>> GetOpportunityContacts(int opportunityId, bool isNext)
        {
            var builder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters = new List<IFilter>
                {
                    new IntegerFilter("OpportunityID", opportunityId),
                    new StringFilter("and", "Type","A")
                },
                OrderBy = "ContactFullName"
            };
            // Pages hold 20 contacts, ordered by full name so the skip token walks one fixed
            // order.
            builder.Top = 20;
            if (isNext)
            {
                // Without a token no request is made: either the last page was reached or no first
                // page was loaded.
                if (string.IsNullOrEmpty(_skipToken))
                    return new List<ContactListItem>();
                builder.SkipToken = _skipToken;
            }
            
            var data = await _synergyDataSource.GetListAsync<OpportunityContactListItemData>(builder.Build(), CancellationTokenSource.Token);
            // The token is read from the data source after this request, so it belongs to the page
            // just loaded.
            _skipToken = _synergyDataSource.SkipToken;

            return ConvertToContactListFromData(data);
        }

        private List<ContactListItem> ConvertToContactListFromData(List<OpportunityContactListItemData> data)
        {
            // A null result from the data source gives an empty list here.
            var contacts = new List<ContactListItem>();
            
            if (data != null)
            {
                foreach (var item in data)
                {
                    // JobDescription and RoleDescription are both filled from RoleDescription.
                    var contact = new ContactListItem
                    {
                        Id = item.ContactID,
                        FullName = item.ContactFullName,
                        PersonId = item.PersonID,
                        JobDescription = item.RoleDescription,
                        RoleDescription = item.RoleDescription,
                        IsMain = item.MainContact
                    };

                    contacts.Add(contact);
                }
            }

            return contacts;
        }
    }
}
