/*
 * Contract for getting image bytes for employees, accounts, contacts and arbitrary URLs, with
 * default placeholder images for each kind. The Load methods are async or callback based, while
 * the TryGet methods return bytes directly.
 */
using System;
using System.Threading.Tasks;

namespace CyveTix.DataSources.Interfaces
{
    public interface IImageEngine
    {
        Task Initialize();

        void Clear();

        Task<byte[]> LoadEmployeeImageAsync(int employeeId);

        Task<byte[]> LoadAccountImageAsync(Guid accountId);

        Task<byte[]> LoadContactImageAsync(Guid contactId);

        byte[] DefaultEmployeeImage();

        byte[] DefaultAccountImage();

        byte[] DefaultContactImage();

        byte[] DefaultPhotoImage();

        byte[] TryGetImage(string url);

        byte[] TryGetEmployeeImage(int employeeId);

        /// <summary>
        /// The callback gets the bytes and a flag; the overload that takes an int passes it back,
        /// so the caller can match each result to its request.
        /// </summary>
        void LoadSmallImage(string url, Action<byte[], bool> imageLoaded);

        void LoadSmallImage(string url, int identifier, Action<byte[], int, bool> imageLoaded);

        void LoadImage(string url, Action<byte[], bool> imageLoaded);

        void LoadImage(string url, int identifier, Action<byte[], int, bool> imageLoaded);
    }
}
