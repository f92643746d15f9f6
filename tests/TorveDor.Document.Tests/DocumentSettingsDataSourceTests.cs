/*
 * Writes view modes and list filters through one settings data source, then reads them back
 * through a second one built on the same in-memory store, the way a restart would.
 */
using System.Collections.Generic;
using CyveTix.App.Controls.ViewModels;
using CyveTix.Helpers;
using CyveTix.Tests;
using TorveDor.Document.DataSources;
using TorveDor.Document.ViewModels;
using Xunit;

namespace TorveDor.Document.Tests;

public class DocumentSettingsDataSourceTests
{
    [Fact]
    public void ListChoicesSurviveARestartAndEachEntityKeepsItsOwnViewMode()
    {
        var store = new MemorySettings();
        // The object initializer writes through the property setters into the store; this instance
        // is not used again.
        var before = new DocumentSettingsDataSource(store)
        {
            AccountDocumentsViewMode = DocumentsViewMode.Summary,
            DocumentListFilters = new FilterSettings
            {
                SelectedFilters = new Dictionary<string, int> { { "Involvement", 1 }, { "DocumentType", 20 } },
                SelectedSorting = (int)SortingOption.DocumentCreated,
                SortingDescending = false
            }
        };

        var after = new DocumentSettingsDataSource(store);

        Assert.Equal(DocumentsViewMode.Summary, after.AccountDocumentsViewMode);
        // Only the account mode was set, so the project mode reads as List.
        Assert.Equal(DocumentsViewMode.List, after.ProjectDocumentsViewMode);
        // The filter dictionary, the sorting and the direction all come back, including a
        // descending flag of false.
        Assert.Equal(20, after.DocumentListFilters.SelectedFilters["DocumentType"]);
        Assert.Equal((int)SortingOption.DocumentCreated, after.DocumentListFilters.SelectedSorting);
        Assert.False(after.DocumentListFilters.SortingDescending);
    }
}
