/*
 * Marks a CalvetroEntity as sick leave by overriding EntityName with "SickLeave".
 */
using CyveTix.App.Models;

namespace TorveDor.Absence
{
    public sealed class SickLeaveEntity : CalvetroEntity
    {
        public override string EntityName => "SickLeave";
    }
}
