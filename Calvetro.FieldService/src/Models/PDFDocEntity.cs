/*
 * Pairs a PDF document's file name with its URL.
 */
namespace Calvetro.FieldService.Models
{
    public class PDFDocEntity
    {
        public string FileName { get; set; }

        public string Url { get; set; }

        public PDFDocEntity()
        {
        }
    }
}
