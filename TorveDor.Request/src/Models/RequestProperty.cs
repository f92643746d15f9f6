/*
 * Adds the AddIfNotExistsInPrefill flag to EntityProperty<T> and marks the result as an
 * IRequestProperty.
 */
using CyveTix.Synergy.DataModels;

namespace TorveDor.Request.Models
{
    public class RequestProperty<T> : EntityProperty<T>, IRequestProperty
    {
        public bool AddIfNotExistsInPrefill { get; set; }
    }
}
