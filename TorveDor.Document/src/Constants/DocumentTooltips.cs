/*
 * Holds one static tooltip string whose value repeats its own field name.
 */
namespace TorveDor.Document.Constants
{
    public class DocumentTooltips
    {
        public DocumentTooltips()
        {
        }

        public static string ThereIsASidebar = "ThereIsASidebar";
    }
}
