/*
 * Exposes the sorting option used for opportunities, which can be read and written.
 */
using CyveTix.Helpers;

namespace TorveDor.Opportunity.DataSources
{
    public interface IOpportunitySettingsDataSource
    {
        SortingOption OpportunitiesSortingOption { get; set; }
    }
}
