using CyveTix.App.Models;

namespace TorveDor.Project
{
    /// <summary>
    /// The project entity class, this is the Synergy implementation, which extends the base CalvetroEntity and must
    /// implement its abstract method to return the name of the entity to be used for API requests
    /// </summary>
    public sealed class ProjectEntity : CalvetroEntity
    {
        /// <inheritDoc />
        public override string EntityName => "Project";

        /// <summary>
        /// Returns a fixed minimum server version rather than null; CalvetroEntity decides how it is
        /// checked.
        /// </summary>
        public override double? MinimumServerVersion => 262.1;
    }
}
