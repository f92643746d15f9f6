namespace TorveDor.Report.ViewModels
{
    /// <summary>
    /// The report list screen, opened from the main menu or with an account's reports.
    /// </summary>
    public interface IReportsViewModel
    {
    }
}
