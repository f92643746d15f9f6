namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the lost popup.
    /// </summary>
    public interface IOpportunityLostViewModel
    {
    }
}
