/*
 * Reads and writes contacts through Synergy REST endpoints and maps the service data models to the
 * app's Contact and ContactListItem models. Each list query has a first-page form and a next-page
 * form. Both build an EndpointBuilder request with Top = 20, call the data source, and then copy
 * the data source's SkipToken into the single _skipToken field. That field is shared by the
 * recent, search, account and opportunity lists, so a next-page call continues whichever list call
 * ran last, and it should follow the first-page call of the same list. Single contacts are fetched
 * and saved through the ContactPerson entity endpoint.
 */
namespace TorveDor.Account.Repositories
{
    using CyveTix.Helpers;
    using CyveTix.Repositories;
    using TorveDor.Account.DataModels.Contacts;
    using TorveDor.Account.Models;
    using TorveDor.Account.Models.Contacts;
    using System;
    using CyveTix.DataSources.Interfaces;
    using CyveTix.Synergy.Interfaces;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using System.Threading.Tasks;

    public class ContactRepository : BaseRepository, IContactRepository
    {
        #region Fields

        /// <summary>
        /// Performs every REST call here; its SkipToken property is read right after each list call
        /// to capture the paging cursor.
        /// </summary>
        private readonly ISynergyDataSource _synergyDataSource;
        /// <summary>
        /// Used only by SearchContacts, to read the current user's ResourceId when the "my
        /// contacts" filter applies.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;

        /// <summary>
        /// Paging cursor for the next page of whichever list was fetched last; it is overwritten
        /// after every list fetch. The recent, search and account lists return an empty list
        /// without calling the service when it is null or empty. GetOpportunityContacts passes it
        /// on without that check.
        /// </summary>
        private string _skipToken;

        #endregion

        #region Constructor

        public ContactRepository(ISynergyDataSource dataSource, IApplicationInfo appInfo)
        {
            _synergyDataSource = dataSource;
            _applicationInfo = appInfo;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Fetches the first page, which also replaces the cursor that GetNextRecentContacts relies
        /// on.
        /// </summary>
        public async Task<List<ContactListItem>> GetRecentContacts()
        {
            return await GetRecentContacts(false);
        }

        public async Task<List<ContactListItem>> GetNextRecentContacts()
        {
            return await GetRecentContacts(true);
        }

        /// <summary>
        /// The public parameter order differs from the private overload: isNext is fixed to false
        /// and isMy moves to the last position.
        /// </summary>
        public async Task<List<ContactListItem>> SearchContacts(string query, bool isMy, Guid? accountId)
        {
            return await SearchContacts(query, false, accountId, isMy);
        }

        public async Task<List<ContactListItem>> SearchNextContacts(string query, bool isMy, Guid? accountId)
        {
            return await SearchContacts(query, true, accountId, isMy);
        }

        public async Task<List<ContactListItem>> GetAccountContacts(Guid accountId)
        {
            return await GetAccountContacts(accountId, false);
        }

        public async Task<List<ContactListItem>> GetNextAccountContacts(Guid accountId)
        {
            return await GetAccountContacts(accountId, true);
        }

        /// <summary>
        /// Filters ContactPerson on ContactId; if the data source returns null,
        /// ConvertToContactFromData passes that null through to the caller.
        /// </summary>
        public async Task<Contact> GetContact(Guid id)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/ContactPerson")
            {
                Filters =
                    {
                        new GuidFilter(Constants.Contacts.ContactId, id)
                    }
            };

            // CancellationTokenSource comes from BaseRepository, so cancelling it aborts this
            // request along with every other request of this repository.
            ContactData contactData = await _synergyDataSource
                .GetEntityAsync<ContactData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return ConvertToContactFromData(contactData);
        }

        /// <summary>
        /// Maps each title to its description and code; a null response yields an empty list rather
        /// than null.
        /// </summary>
        public async Task<List<TitleListItem>> GetTitles()
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/Title");

            List<TitleListItemData> titleListItemData = await _synergyDataSource
                .GetListAsync<TitleListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            List<TitleListItem> results = new List<TitleListItem>();

            if (titleListItemData != null)
            {
                foreach (TitleListItemData data in titleListItemData)
                {
                    TitleListItem item = new TitleListItem
                    {
                        Description = data.Description,
                        TitleCode = data.TitleCode
                    };

                    results.Add(item);
                }
            }

            return results;
        }

        /// <summary>
        /// The contact must not be null: the conversion would return null and the Active assignment
        /// below would then throw a NullReferenceException.
        /// </summary>
        public async Task<Contact> SaveContact(Contact contact)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/ContactPerson");

            ContactData data = ConvertToContactDataFromContact(contact);
            data.Active = true; // We do not support creating an inactive contact

            // The posted body is the JSON of the whole ContactData; the saved record comes back
            // and is mapped again, so a null response gives a null Contact.
            ContactData responseData = await _synergyDataSource
                .PostAsync<ContactData>(endpointBuilder.Build(), JsonConvert.SerializeObject(data), CancellationTokenSource.Token);

            return ConvertToContactFromData(responseData);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its completion; it works as
        /// fire-and-forget logging of an opened contact.
        /// </summary>
        public async void RegisterContactOpened(Guid id)
        {
            // The Guid's default ToString gives the 36-character hyphenated form, which is placed
            // inside the single-quoted Value.
            string json = "{ 'InputMessage': { 'Entity':'ContactPerson', 'Value':'" + id + "'} }";

            await _synergyDataSource.SendBacoAppLogAsync(json);
        }

        public async Task<List<ContactListItem>> GetOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId, false);
        }

        public async Task<List<ContactListItem>> GetNextOpportunityContactsAsync(int opportunityId)
        {
            return await GetOpportunityContacts(opportunityId, true);
        }

        /// <summary>
        /// Uses the same opportunity filters as GetOpportunityContacts plus MainContact = true,
        /// without Top or paging. It returns the first mapped item, or null when nothing matches or
        /// the response is null. The shared cursor is not touched.
        /// </summary>
        public async Task<ContactListItem> GetMainOpportunityContact(int opportunityId)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters =
                {
                    new IntegerFilter(Constants.Contacts.OpportunityId, opportunityId),
                    new StringFilter(Constants.And, Constants.Type, "A"),
                    new BoolFilter(Constants.And, Constants.MainContact, true)
                }
            };

            List<OpportunityContactListItemData> contactData = await _synergyDataSource
                .GetListAsync<OpportunityContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return ConvertToContactListFromData(contactData).FirstOrDefault();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Requests 20 recent contacts with EnableMainSocial = true. With isNext it continues from
        /// the stored cursor.
        /// </summary>
        public async Task<List<ContactListItem>> GetRecentContacts(bool isNext)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/RecentContactList")
            {
                Top = 20,
                Filters =
                {
                    new BoolFilter(Constants.Contacts.EnableMainSocial, true)
                }
            };

            if (isNext)
            {
                // When there is no cursor there is no further page, so the method answers empty
                // without a network call.
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<ContactListItem>();
                }
                endpointBuilder.SkipToken = _skipToken;
            }

            List <ContactListItemData> contactsData = await _synergyDataSource
                .GetListAsync<ContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            // Stored on first-page calls too, so the next call resumes right after this page; a
            // null or empty value here ends paging.
            _skipToken = _synergyDataSource.SkipToken;

            // Uses the ContactListItemData overload of ConvertToContactListFromData, which takes
            // Id from ID and forces IsMain to false. This differs from the search and account
            // lists, which use ContactID.
            return ConvertToContactListFromData(contactsData);
        }

        /// <summary>
        /// Returns 20 active contacts with EnableMainSocial = true, ordered by FullName and limited
        /// to the selected columns. The optional name text, account and "my contacts" filters are
        /// ANDed on top of that.
        /// </summary>
        private async Task<List<ContactListItem>> SearchContacts(string query, bool isNext, Guid? accountId, bool isMy)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/ContactPerson")
            {
                Top = 20,
                OrderBy = Constants.Contacts.FullName,
                Select = new List<string>
                {
                    Constants.Contacts.ContactId,
                    Constants.Contacts.FullName,
                    Constants.Contacts.AccountName,
                    Constants.Contacts.JobDescription,
                    Constants.Contacts.PersonId,
                    Constants.Contacts.MainSocialType,
                    Constants.Contacts.MainSocialLink
                },
                Filters =
                {
                    new BoolFilter(Constants.Contacts.EnableMainSocial, true),
                    new BoolFilter(Constants.And, Constants.FieldActive, true)
                }
            };

            if (!string.IsNullOrEmpty(query))
            {
                // Quotes are doubled first, as OData string literals require, and the result is
                // then percent-encoded for the URL. For example, "O'Brien" becomes "O''Brien"
                // before encoding, and "Ann Lee" becomes "Ann%20Lee".
                query = Uri.EscapeDataString(query.Replace("'", "''"));
                // The substringof expression takes the place where other BoolFilters put a field
                // name, so it matches contacts whose FullName contains the query text.
                endpointBuilder.Filters.Add(new BoolFilter($"{Constants.And}", $"substringof('{query}', FullName)", true));
            }

            // An account id takes precedence: when it is present, isMy is ignored.
            if (accountId.HasValue)
            {
                endpointBuilder.Filters.Add(new GuidFilter(Constants.And, Constants.Contacts.AccountId, accountId.Value));
            }
            else if (isMy)
            {
                // Limits the list to contacts whose account manager is the signed-in user's
                // resource.
                int userId = _applicationInfo.UserInfo.ResourceId;
                endpointBuilder.Filters.Add(new IntegerFilter(Constants.And, Constants.Contacts.AccountManagerId, userId));
            }

            // The stored cursor is not tied to the query text, so the caller must pass the same
            // query, account and isMy as on the first-page call.
            if (isNext)
            {
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<ContactListItem>();
                }
                endpointBuilder.SkipToken = _skipToken;
            }

            List<ContactListItemData> dataList = await _synergyDataSource
                .GetListAsync<ContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            _skipToken = _synergyDataSource.SkipToken;

            // The cursor was already updated above even when the list is null; the caller still
            // gets an empty list, never null.
            if (dataList == null)
            {
                return new List<ContactListItem>();
            }

            // Items are mapped one by one; a null element in the response becomes a null entry in
            // the result.
            return dataList.Select(ConvertToContactListItemFromData).ToList();
        }

        /// <summary>
        /// Lists active contacts of one account with EnableMainSocial = true, ordered by FullName
        /// and 20 per page. MainContact and AccountId are selected as well, so IsMain is filled
        /// from the data.
        /// </summary>
        private async Task<List<ContactListItem>> GetAccountContacts(Guid accountId, bool isNext)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/ContactPerson")
            {
                Top = 20,
                Select = new List<string>
                {
                    Constants.Contacts.ContactId,
                    Constants.Contacts.FullName,
                    Constants.Contacts.AccountName,
                    Constants.Contacts.JobDescription,
                    Constants.Contacts.PersonId,
                    Constants.Contacts.MainSocialType,
                    Constants.Contacts.MainSocialLink,
                    Constants.Contacts.MainContact,
                    Constants.Contacts.AccountId
                },
                Filters =
                {
                    new GuidFilter(Constants.Contacts.AccountId, accountId),
                    new BoolFilter(Constants.And, Constants.Contacts.EnableMainSocial, true),
                    new BoolFilter(Constants.And, Constants.FieldActive, true)
                },
                OrderBy = Constants.Contacts.FullName
            };

            if (isNext)
            {
                if (string.IsNullOrEmpty(_skipToken))
                {
                    return new List<ContactListItem>();
                }
                endpointBuilder.SkipToken = _skipToken;
            }

            List<ContactListItemData> contactsData = await _synergyDataSource
                .GetListAsync<ContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            _skipToken = _synergyDataSource.SkipToken;

            // A null response gives an empty list; each element is mapped with
            // ConvertToContactListItemFromData.
            List<ContactListItem> results = new List<ContactListItem>();
            if (contactsData != null)
            {
                foreach (ContactListItemData data in contactsData)
                {
                    results.Add(ConvertToContactListItemFromData(data));
                }
            }

            return results;
        }

        /// <summary>
        /// Copies the list fields, taking the id from ContactID and IsMain from MainContact. It
        /// returns null for null input.
        /// </summary>
        private ContactListItem ConvertToContactListItemFromData(ContactListItemData data)
        {
            if (data != null)
            {
                var model = new ContactListItem
                {
                    Id = data.ContactID,
                    FullName = data.FullName,
                    JobDescription = data.JobDescription,
                    AccountName = data.AccountName,
                    MainSocialLink = data.MainSocialLink,
                    MainSocialType = data.MainSocialType,
                    PersonId = data.PersonID,
                    RoleDescription = data.RoleDescription,
                    IsMain = data.MainContact
                };

                // Some responses fill ContactFullName instead of FullName, so a blank FullName
                // falls back to it.
                if (string.IsNullOrWhiteSpace(data.FullName))
                {
                    model.FullName = data.ContactFullName;
                }

                return model;
            }

            return null;
        }

        /// <summary>
        /// Copies the fields one to one; the only rename is Active to IsActive. Null input gives
        /// null.
        /// </summary>
        private Contact ConvertToContactFromData(ContactData data)
        {
            if (data != null)
            {
                return new Contact
                {
                    Id = data.ContactID,
                    FullName = data.FullName,
                    FirstName = data.FirstName,
                    MiddleName = data.MiddleName,
                    Initials = data.Initials,
                    LastName = data.LastName,
                    MainContact = data.MainContact,
                    AccountId = data.AccountID,
                    AccountType = data.AccountType,
                    AccountTypeDescription = data.AccountTypeDescription,
                    AccountName = data.AccountName,
                    MobileNumber = data.MobileNumber,
                    PhoneNumber = data.PhoneNumber,
                    EmailAddress = data.EmailAddress,
                    PersonId = data.PersonID,
                    TitleDescription = data.TitleDescription,
                    JobDescription = data.JobDescription,
                    Title = data.Title,
                    IsActive = data.Active
                };
            }

            return null;
        }

        /// <summary>
        /// The inverse of ConvertToContactFromData, which SaveContact uses to build the POST body;
        /// null in gives null out.
        /// </summary>
        private ContactData ConvertToContactDataFromContact(Contact contact)
        {
            if (contact != null)
            {
                return new ContactData
                {
                    ContactID = contact.Id,
                    FullName = contact.FullName,
                    FirstName = contact.FirstName,
                    MiddleName = contact.MiddleName,
                    Initials = contact.Initials,
                    LastName = contact.LastName,
                    MainContact = contact.MainContact,
                    AccountID = contact.AccountId,
                    AccountType = contact.AccountType,
                    AccountTypeDescription = contact.AccountTypeDescription,
                    AccountName = contact.AccountName,
                    MobileNumber = contact.MobileNumber,
                    PhoneNumber = contact.PhoneNumber,
                    EmailAddress = contact.EmailAddress,
                    PersonID = contact.PersonId,
                    TitleDescription = contact.TitleDescription,
                    JobDescription = contact.JobDescription,
                    Title = contact.Title,
                    Active = contact.IsActive
                };
            }

            return null;
        }

        /// <summary>
        /// Maps the id from ID, sets IsMain to false for every item and leaves RoleDescription
        /// unset. A null list gives an empty list.
        /// </summary>
        private List<ContactListItem> ConvertToContactListFromData(List<ContactListItemData> data)
        {
            List<ContactListItem> results = new List<ContactListItem>();

            if (data != null)
            {
                foreach (ContactListItemData contactListItemData in data)
                {
                    ContactListItem contactListItem = new ContactListItem
                    {
                        Id = contactListItemData.ID,
                        FullName = contactListItemData.FullName,
                        JobDescription = contactListItemData.JobDescription,
                        IsMain = false,
                        MainSocialLink = contactListItemData.MainSocialLink,
                        MainSocialType = contactListItemData.MainSocialType,
                        PersonId = contactListItemData.PersonID,
                        AccountName = contactListItemData.AccountName
                    };

                    results.Add(contactListItem);
                }
            }

            return results;
        }

        /// <summary>
        /// Lists type "A" contacts of an opportunity, ordered by ContactFullName and 20 per page.
        /// The cursor is sent only for a next page; a first page sends none.
        /// </summary>
        private async Task<List<ContactListItem>> GetOpportunityContacts(int opportunityId, bool isNext)
        {
            EndpointBuilder endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/OpportunityContact")
            {
                Filters =
                {
                    new IntegerFilter(Constants.Contacts.OpportunityId, opportunityId),
                    new StringFilter(Constants.And, Constants.Type, "A"),
                },
                OrderBy = "ContactFullName",
                Top = 20,
                SkipToken = isNext ? _skipToken : null
            };

            List<OpportunityContactListItemData> contactData = await _synergyDataSource
                .GetListAsync<OpportunityContactListItemData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            // Overwrites the shared cursor, so a following next-page call of any list continues
            // from this opportunity list.
            _skipToken = _synergyDataSource.SkipToken;

            return ConvertToContactListFromData(contactData);
        }

        /// <summary>
        /// Opportunity rows carry no job title, so RoleDescription fills both JobDescription and
        /// RoleDescription. AccountName and the social fields stay unset.
        /// </summary>
        private List<ContactListItem> ConvertToContactListFromData(List<OpportunityContactListItemData> data)
        {
            List<ContactListItem> results = new List<ContactListItem>();

            if (data != null)
            {
                foreach (OpportunityContactListItemData contactListItemData in data)
                {
                    ContactListItem contactListItem = new ContactListItem
                    {
                        Id = contactListItemData.ContactID,
                        FullName = contactListItemData.ContactFullName,
                        PersonId = contactListItemData.PersonID,
                        JobDescription = contactListItemData.RoleDescription,
                        RoleDescription = contactListItemData.RoleDescription,
                        IsMain = contactListItemData.MainContact
                    };

                    results.Add(contactListItem);
                }
            }

            return results;
        }

        #endregion
    }
}
