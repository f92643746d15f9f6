/*
 * Extends the base image engine with async loaders for account, contact and item pictures and
 * default images for each kind. Employee pictures are found by numeric id, through a synchronous
 * try method or as a URL, and a stored one can be cleared.
 */
using CyveTix.App.Interfaces;
using System;
using System.Threading.Tasks;

namespace CyveTix.Synergy.Interfaces
{
    public interface IImageEngine : IBaseImageEngine
    {
        Task<byte[]> LoadAccountImageAsync(Guid accountId, string accountType);

        Task<byte[]> LoadContactImageAsync(Guid contactId);

        Task<byte[]> LoadItemImageAsync(string itemCode);

        byte[] DefaultEmployeeImage();

        /// <summary>
        /// This default takes the account type, as the account loader does.
        /// </summary>
        byte[] DefaultAccountImage(string accountType);

        byte[] DefaultContactImage();       
        byte[] DefaultPhotoImage();
        byte[] DefaultItemImage();

        byte[] TryGetEmployeeImage(int employeeId);
        string GetEmployeeImageUrl(int employeeId);

        /// <summary>
        /// Forgets the stored picture of an employee, so the next load fetches it anew.
        /// </summary>
        void ClearEmployeeImageFromDBAndMemory(int employeeId);
    }
}
