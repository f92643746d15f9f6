namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the lost-reason and competitor browser.
    /// </summary>
    public interface IOpportunityLostBrowserViewModel
    {
    }
}
