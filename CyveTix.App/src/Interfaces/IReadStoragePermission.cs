using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CyveTix.App.Interfaces
{
    /// <summary>
    /// Checks or requests the storage read permission, returning the Xamarin.Essentials
    /// PermissionStatus.
    /// </summary>
    public interface IReadStoragePermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }
}
