/*
 * Sort choices numbered from None = 0 through DefaultOldestFirst = 14, followed by alias names
 * that reuse those values.
 */
namespace CyveTix.Helpers;

/// <summary>
/// Sorting option.
/// </summary>
public enum SortingOption
{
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
    Description,
    Number,
    NameAscending,
    DescendingTitle,
    DefaultOldestFirst,

    // The names that callers use for the options above.
    Undefined = None,
    /// <summary>
    /// Each alias equals its target, so ModifiedDate, Modified, LatestEdit, ByEditDate,
    /// ModifiedDateDescending and DocumentLastModified cannot be told apart at run time. ToString
    /// may print any one of them, and a name ending in Descending carries no separate direction.
    /// </summary>
    Modified = ModifiedDate,
    LatestEdit = ModifiedDate,
    ByEditDate = ModifiedDate,
    ModifiedDateDescending = ModifiedDate,
    DocumentLastModified = ModifiedDate,
    ByStartDate = StartDate,
    DateStartDescending = StartDate,
    ByEndDate = EndDate,
    DateEndDescending = EndDate,
    DateCreatedDate = CreatedDate,
    DocumentCreated = CreatedDate,
    FollowupDate = FollowUpDate,
    OpportunityFollowUpDate = FollowUpDate,
    OpportunityCloseDate = CloseDate,
    ProjectNo = Number
}
