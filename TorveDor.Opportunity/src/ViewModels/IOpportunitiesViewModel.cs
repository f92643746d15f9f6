namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the opportunities list.
    /// </summary>
    public interface IOpportunitiesViewModel
    {
    }
}
