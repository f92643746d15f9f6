/*
 * Declares the asynchronous contract for locating accounts by coordinates and radius, and for
 * storing an account's position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveTix.Repositories;
using TorveDor.Account.Models;

namespace TorveDor.Account.Repositories
{
    public interface INearbyRepository : IBaseRepository
    {
        /// <summary>
        /// Longitude comes before latitude in both coordinate queries.
        /// </summary>
        Task<List<NearbyAccount>> GetAllNearbyAccounts(double longitude, double latitude, double radius);
        /// <summary>
        /// Takes no coordinates, unlike the other two list queries.
        /// </summary>
        Task<List<NearbyAccount>> GetMyNearbyAccounts();
        Task<List<NearbyAccount>> GetNearbyAccounts(double longitude, double latitude, double radius);

        Task UpdateAddressLocation(NearbyAccount account);

        Task PinPointNearbyAccount(NearbyAccount account);

        Task<NearbyAccount> GetNearbyAccount(Guid accountId);
    }
}
