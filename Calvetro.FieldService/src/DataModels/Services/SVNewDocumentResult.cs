/*
 * Result of creating a document, carrying only the new ID as a string.
 */
namespace Calvetro.FieldService.DataModels.Services
{
    public class SVNewDocumentResult
    {
        public SVNewDocumentResult()
        { }

        public string ID { get; set; }
    }
}
