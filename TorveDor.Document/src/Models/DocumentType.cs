/*
 * Pairs a numeric document type with its description and its category's description.
 */
namespace TorveDor.Document.Models
{
    public class DocumentType
    {
        public string TypeDescription { get; set; }

        public int Type { get; set; }

        public string CategoryDescription { get; set; }
    }
}
