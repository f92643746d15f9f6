namespace CyveTix.Helpers;

/// <summary>
/// Sorting option.
/// </summary>
public enum SortingOption
{
    /// <summary>
    /// None is the default value and means unsorted.
    /// </summary>
    None,
    ModifiedDate,
    StartDate,
    EndDate,
    Summary,
    Recent,
    CreatedDate,
    FollowUpDate,
    CloseDate,
    Code,
    Description
}
