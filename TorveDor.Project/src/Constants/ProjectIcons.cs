namespace TorveDor.Project.Constants
{
    /// <summary>
    /// The icons used in the Project module
    /// </summary>
    public static class ProjectIcons
    {
        /// <summary>
        /// The project icon file
        /// </summary>
        public static string Project = "TorveDor.Project.Assets.Icons.Project.svg";

        /// <summary>
        /// The start date icon file
        /// </summary>
        public static string StartDate = "TorveDor.Project.Assets.Icons.StartDate.svg";

        /// <summary>
        /// The end date icon file
        /// </summary>
        public static string EndDate = "TorveDor.Project.Assets.Icons.EndDate.svg";

        /// <summary>
        /// The sub projects icon file
        /// </summary>
        public static string SubProjects = "TorveDor.Project.Assets.Icons.SubProjects.svg";

        /// <summary>
        /// The members icon file
        /// </summary>
        public static string Members = "TorveDor.Project.Assets.Icons.Members.svg";

        /// <summary>
        /// The status icon file
        /// </summary>
        public static string Status = "TorveDor.Project.Assets.Icons.Status.svg";
    }
}
