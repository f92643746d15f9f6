namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the card's contacts tab.
    /// </summary>
    public interface IOpportunityContactListViewModel
    {
    }
}
