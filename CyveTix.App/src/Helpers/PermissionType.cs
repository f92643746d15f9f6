namespace CyveTix.App.Helpers
{
    /// <summary>
    /// None is the default and requests no permission.
    /// </summary>
    public enum PermissionType
    {
        None,
        Camera,
        Storage,
        Location,

        /// <summary>
        /// The same as Storage.
        /// </summary>
        ExternalStorage = Storage
    }
}
