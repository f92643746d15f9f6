namespace TorveDor.Report.ViewModels
{
    /// <summary>
    /// The report card: one report page in a web view, with paging arrows.
    /// </summary>
    public interface IReportCardViewModel
    {
    }
}
