/*
 * Pairs a numeric document type with its description and its category's description.
 */
namespace TorveDor.Document.DataModels
{
    public class DocumentTypeData
    {
        public int DocumentType { get; set; }
        public string DocumentTypeDescription { get; set; }
        public string DocumentCategoryDescription { get; set; }
    }
}
