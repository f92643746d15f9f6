/*
 * Contract for an account editor receiving a Contact through a callback and countries to cache.
 */
using System.Collections.Generic;

using TorveDor.Account.Models.Accounts;
using TorveDor.Account.Models.Contacts;

namespace TorveDor.Account.ViewModels
{
    public interface IEditAccountViewModel
    {
        void NewAccountCallback(Contact contact);

        void CacheCountries(IEnumerable<Country> data);
    }
}
