namespace TorveDor.Report.Constants
{
    /// <summary>
    /// Report icons.
    /// </summary>
    public static class ReportIcons
    {
        /// <summary>
        /// The report icon resource.
        /// </summary>
        public static string Report = "TorveDor.Report.Assets.Icons.Report.svg";
    }
}
