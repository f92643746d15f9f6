/*
 * Adds to the base image source calls that fetch raw image bytes for an item by code, an account
 * by id and type, and a contact.
 */
using CyveTix.DataSources.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Interfaces
{
    public interface IImageDataSource : IBaseImageDataSource
    {
        Task<byte[]> GetItemImageAsync(string itemCode);

        Task<byte[]> GetAccountImageAsync(Guid accountId, string accountType);

        Task<byte[]> GetContactImageAsync(Guid contactId);
    }
}
