/*
 * Exposes a readable and writable sort choice for opportunity listings.
 */
using CyveTix.Helpers;

namespace ObvoDex.DataSources
{
    public interface ICRMSettingsDataSource
    {
        SortingOption OpportunitiesSortingOption { get; set; }
    }
}
