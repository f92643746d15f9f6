/*
 * Turns URLs into Uris with UriFromUrl, then reads image bytes by Uri or by integer employee id.
 */
using System;
namespace CyveTix.DataSources.Interfaces;

using System.Threading.Tasks;

public interface IBaseImageDataSource
{
    Uri UriFromUrl(string url);

    Task<byte[]> GetImageAsync(Uri imageUri);

    Task<byte[]> GetEmployeeImageAsync(int employeeId);
    string GetEmployeeImageUrl(int employeeId);
}
