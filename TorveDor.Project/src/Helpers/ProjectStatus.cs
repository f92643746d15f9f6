namespace TorveDor.Project.Helpers
{
    /// <summary>
    /// Defines the <see cref="ProjectStatus" />.
    /// </summary>
    public enum ProjectStatus {
        /// <summary>
        /// Active
        /// </summary>
        Active,

        /// <summary>
        /// Inactive
        /// </summary>
        Inactive,
    }
}
