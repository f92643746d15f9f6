namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the opportunity editor.
    /// </summary>
    public interface IEditOpportunityViewModel
    {
    }
}
