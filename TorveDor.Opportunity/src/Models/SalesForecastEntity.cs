/*
 * Sealed entity type whose only own member overrides the base entity name with "SalesForecast".
 */
using CyveTix.App.Models;

namespace TorveDor.Opportunity.Models
{
    public sealed class SalesForecastEntity : CalvetroEntity
    {
        public override string EntityName => "SalesForecast";
    }
}
