/*
 * Shared constants for the document module: two string keys, two numeric document type ids and a
 * minimal document flow version.
 */
namespace TorveDor.Document.Constants
{
    public static class DocumentConstants
    {
        public const string NotesRefreshKey = "NotesRefresh";
        public const string DocumentsRefreshKey = "DocumentsRefresh";

        public const int NotesDocumentType = 86;
        public const int payrollSlipDocumentType = 4;
        public const double DocumentFlowMinimalVersion = 266.3;
    }
}
