using System.Threading.Tasks;
using CyveTix.App.Interfaces;
using DryIoc;
using Xamarin.Essentials;

namespace CyveTix.App.Helpers
{
    /// <summary>
    /// Checks a permission and asks the user for it when it isn't granted yet.
    /// </summary>
    public static class PermissionHelper
    {
        /// <summary>
        /// True when the app has (or has just been given) the permission. None needs nothing.
        /// Reading storage goes through the platform's IReadStoragePermission when registered.
        /// </summary>
        public static async Task<bool> CheckPermision(PermissionType permission)
        {
            switch (permission)
            {
                case PermissionType.Camera:
                    return await CheckAndRequest<Permissions.Camera>();
                case PermissionType.Storage:
                    var storage = IoC.Container?.Resolve<IReadStoragePermission>(IfUnresolved.ReturnDefault);
                    if (storage != null)
                    {
                        return await storage.CheckStatusAsync() == PermissionStatus.Granted
                            || await storage.RequestAsync() == PermissionStatus.Granted;
                    }
                    return await CheckAndRequest<Permissions.StorageRead>();
                case PermissionType.Location:
                    // The Xamarin.Essentials stand-in has no location permission to ask for; the
                    // location request itself fails when the user has refused it.
                    return true;
                default:
                    return true;
            }
        }

        private static async Task<bool> CheckAndRequest<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            if (await Permissions.CheckStatusAsync<TPermission>() == PermissionStatus.Granted)
            {
                return true;
            }

            return await Permissions.RequestAsync<TPermission>() == PermissionStatus.Granted;
        }
    }
}
