// Stands in for Plugin.Permissions, to which an Android activity hands the answers of the
// system's permission dialogs. The device grants every permission and shows no dialog, so the
// answers are taken and nothing waits on them.
using System;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The grant results are Android's Permission values, taken as any array.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
