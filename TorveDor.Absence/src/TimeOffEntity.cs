/*
 * Marks a CalvetroEntity as time off by overriding EntityName with "TimeOff".
 */
using CyveTix.App.Models;

namespace TorveDor.Absence
{
    public sealed class TimeOffEntity : CalvetroEntity
    {
        public override string EntityName => "TimeOff";
    }
}
