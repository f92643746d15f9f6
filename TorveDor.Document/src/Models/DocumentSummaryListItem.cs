/*
 * Holds an immutable count of documents for one type, with all values fixed in the constructor. A
 * null type replaces the given name with the translated "None" text.
 */
using CyveTix.App.Helpers;

namespace TorveDor.Document.Models
{
    public class DocumentSummaryListItem
    {
        public DocumentSummaryListItem(int? type, string documentTypeName, int count, string categoryName)
        {
            Type = type;

            DocumentTypeName = !Type.HasValue ? Translator.Translate("8872", "None") : documentTypeName;
            Count = count;
            // Joins name and count, so a type named "Letter" with count 5 gets the caption "Letter
            // (5)".
            Caption = string.Format("{0} ({1})", DocumentTypeName, Count);
            DocumentCategoryName = categoryName;
        }

        public int? Type { get; }

        public string DocumentTypeName { get; }

        public int Count { get; }

        public string Caption { get; }

        public string DocumentCategoryName { get; }
    }
}
