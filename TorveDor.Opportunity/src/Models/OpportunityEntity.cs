/*
 * Names the server entity "Opportunity" for the shared CalvetroEntity base class.
 */
using CyveTix.App.Models;

namespace TorveDor.Opportunity.Models
{
    public sealed class OpportunityEntity : CalvetroEntity
    {
        public override string EntityName => "Opportunity";
    }
}
