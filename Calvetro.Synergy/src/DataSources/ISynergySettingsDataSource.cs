/*
 * Holds the read-write sort choice applied to the opportunity lists.
 */
using CyveTix.Helpers;

namespace Calvetro.Synergy.DataSources
{
    public interface ISynergySettingsDataSource
    {
        SortingOption OpportunitiesSortingOption { get; set; }
    }
}
