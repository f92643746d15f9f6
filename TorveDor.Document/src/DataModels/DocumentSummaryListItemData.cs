/*
 * Counts documents per type, with a nullable type id and a group label for the type.
 */
namespace TorveDor.Document.DataModels
{
    public class DocumentSummaryListItemData
    {
        public int? DocumentTypeID { get; set; }
        public string DocumentType { get; set; }
        public int CountPerType { get; set; }
        public string DocumentTypeGroup { get; set; }
    }
}
