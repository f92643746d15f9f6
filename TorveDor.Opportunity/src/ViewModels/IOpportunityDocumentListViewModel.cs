namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the card's documents tab.
    /// </summary>
    public interface IOpportunityDocumentListViewModel
    {
    }
}
