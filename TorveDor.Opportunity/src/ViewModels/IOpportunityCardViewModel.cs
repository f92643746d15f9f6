namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the opportunity card.
    /// </summary>
    public interface IOpportunityCardViewModel
    {
    }
}
