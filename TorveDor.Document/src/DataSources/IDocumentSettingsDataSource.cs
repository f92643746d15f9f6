/*
 * Read-write settings for the document list. It holds the list filters and the sorting choice. It
 * also keeps a separate view mode property for each of six entity kinds: account, contact,
 * project, item, employee and opportunity.
 */
using CyveTix.App.Controls.ViewModels;
using TorveDor.Document.ViewModels;

namespace TorveDor.Document.DataSources
{
    using Models;

    public interface IDocumentSettingsDataSource
    {
        FilterSettings DocumentListFilters { get; set; }

        DocumentListFilter DocumentListSortingOption { get; set; }

        DocumentsViewMode AccountDocumentsViewMode { get; set; }
        DocumentsViewMode ContactDocumentsViewMode { get; set; }
        DocumentsViewMode ProjectDocumentsViewMode { get; set; }
        DocumentsViewMode ItemDocumentsViewMode { get; set; }
        DocumentsViewMode EmployeeDocumentsViewMode { get; set; }
        DocumentsViewMode OpportunityDocumentsViewMode { get; set; }
    }
}
