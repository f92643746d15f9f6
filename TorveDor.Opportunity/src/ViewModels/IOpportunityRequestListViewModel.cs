namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the card's requests tab.
    /// </summary>
    public interface IOpportunityRequestListViewModel
    {
    }
}
