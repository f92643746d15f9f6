/*
 * Contract for fetching image bytes from the server by employee, account or contact id, or by URI,
 * and for turning an image URL string into a URI.
 */
using System;
using CyveTix.Helpers;
namespace CyveTix.DataSources.Interfaces
{
    public interface ISynergyImageDataSource
    {
        System.Threading.Tasks.Task<byte[]> GetEmployeeImageAsync(int employeeId);

        System.Threading.Tasks.Task<byte[]> GetAccountImageAsync(Guid accountId);

        System.Threading.Tasks.Task<byte[]> GetContactImageAsync(Guid contactId);

        System.Threading.Tasks.Task<byte[]> GetImageAsync(Uri imageUri);

		/// <summary>
		/// Returns null when no URI can be formed, as the implementation does for empty strings and
		/// data: URLs.
		/// </summary>
		Uri UriFromUrl(string url);
    }
}
