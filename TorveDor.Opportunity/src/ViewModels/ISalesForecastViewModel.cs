namespace TorveDor.Opportunity.ViewModels
{
    /// <summary>
    /// Registration and navigation key of the sales forecast card.
    /// </summary>
    public interface ISalesForecastViewModel
    {
    }
}
