namespace TorveDor.Survey.Models
{
    /// <summary>
    /// The survey list's sorting columns: StartDate (the "Started" column) puts started surveys first.
    /// </summary>
    public enum SortingOptions
    {
        StartDate = 5
    }
}
