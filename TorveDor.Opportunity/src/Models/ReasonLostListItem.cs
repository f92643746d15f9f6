/*
 * Selectable lost reason with a code and a description; reasons are ordered by description when
 * loaded.
 */
namespace TorveDor.Opportunity.Models
{
    public class ReasonLostListItem
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
