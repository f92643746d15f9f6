/*
 * Request property that extends IEntityProperty with a read-write flag for adding it when absent
 * from prefill.
 */
using CyveTix.Synergy.DataModels;

namespace TorveDor.Request.Models
{
    public interface IRequestProperty : IEntityProperty
    {
        bool AddIfNotExistsInPrefill { get; set; }
    }
}
