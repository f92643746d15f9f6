namespace TorveDor.Social.Models
{
    /// <summary>
    /// Enum that represents type of attacments that can happen
    /// </summary>
    public enum EntityType
    {
        /// <summary>
        /// No explicit values, so Employee is 0 and Project 1; keep the order if the numbers are
        /// stored.
        /// </summary>
        Employee,
        Project
    }
}
