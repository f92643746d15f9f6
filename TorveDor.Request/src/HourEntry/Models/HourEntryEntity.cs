/*
 * Marks hour entries as a sealed CalvetroEntity whose EntityName is "HourEntry".
 */
using CyveTix.App.Models;

namespace TorveDor.Request.HourEntry.Models
{
    public sealed class HourEntryEntity : CalvetroEntity
    {
        public override string EntityName => "HourEntry";
    }
}
