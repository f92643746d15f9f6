/*
 * Declares an image source for accounts, contacts, items and employees. It offers asynchronous
 * loads by id or code, synchronous fallback images for each kind, and a synchronous attempt to
 * fetch an employee's image by numeric id.
 */
using System;
using System.Threading.Tasks;
using CyveTix.App.Interfaces;

namespace CyveTix.Synergy.DataSources.Interfaces
{
    public interface IImageEngine : IBaseImageEngine
    {
        Task<byte[]> LoadAccountImageAsync(Guid accountId, string accountType);
        Task<byte[]> LoadContactImageAsync(Guid contactId);
        Task<byte[]> LoadItemImageAsync(string itemCode);
        byte[] DefaultEmployeeImage();
        byte[] DefaultAccountImage(string accountType);
        byte[] DefaultContactImage();
        byte[] DefaultPhotoImage();
        byte[] DefaultItemImage();

        byte[] TryGetEmployeeImage(int employeeId);
    }
}
