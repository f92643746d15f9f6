/*
 * Gives the hour-entry entity the name "HourEntry". App attaches its full-card configuration and
 * registers it with the container.
 */
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using TorveDor.Request.HourEntry;
using TorveDor.Request.HourEntry.Models;
using TorveDor.Request.HourEntry.ViewModels;
using TorveDor.Request.HourEntry.Views;
using TorveDor.Request.Repositories;

namespace Calvetro.HourEntry
{
    public sealed class HourEntryEntity : CalvetroEntity
    {
        public override string EntityName => "HourEntry";
    }
}
