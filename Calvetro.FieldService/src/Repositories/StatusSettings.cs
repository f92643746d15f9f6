/*
 * Holds four boolean flags with no logic; every flag starts false in a new instance.
 */
namespace Calvetro.FieldService.Repositories
{
    public class StatusSettings
    {
        public StatusSettings()
        {
        }

        public bool AdminLocalAllowed { get; set; }

        public bool HasPendingChanges { get; set; }

        public bool IsLocal { get; set; }
        public bool HasConflicts { get; set; }
    }
}
