namespace TorveDor.Project.Helpers
{
    /// <summary>
    /// Defines the <see cref="ProjectSortingOption" />.
    /// </summary>
    public enum ProjectSortingOption {
        /// <summary>
        /// By Number
        /// </summary>
        ProjectNumber,

        /// <summary>
        /// By Start Date
        /// </summary>
        StartDate,

        /// <summary>
        /// The EndDate
        /// </summary>
        EndDate,
    }
}
