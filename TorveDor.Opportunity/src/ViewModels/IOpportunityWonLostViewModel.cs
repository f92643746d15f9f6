namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the won/lost opportunity list.
    /// </summary>
    public interface IOpportunityWonLostViewModel
    {
    }
}
