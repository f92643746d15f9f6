/*
 * Entity descriptor that names the server entity "Opportunity" for the shared CalvetroEntity base.
 */
using CyveTix.App.Models;
using TorveDor.Opportunity.Helpers;

namespace TorveDor.Opportunity.Models
{
    public sealed class OpportunityEntity : CalvetroEntity
    {
        public override string EntityName
        {
            get
            {
                return "Opportunity";
            }
        }
    }
}
