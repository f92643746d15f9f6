/*
 * Holds the keys that identify tooltip hints in the field-service screens, one string per hint.
 */
namespace Calvetro.FieldService.Constants
{
    /// <summary>
    /// Every value is the same text as its field name. Renaming a field leaves the key unchanged,
    /// but editing a value produces a different key.
    /// </summary>
    public static class FieldServiceTooltips
    {
        public static string AboutOfflineInMenu = "AboutOfflineInMenu";
        public static string FirstTimeLocalTodoList = "FirstTimeLocalTodoList";
        public static string MasterDataFromTodoList = "MasterDataFromTodoList";
        public static string MasterDataFromMenu = "MasterDataFromMenu";
        public static string LocalChangeColorInMainCard = "LocalChangeColorInMainCard";

        public static string SearchFromTodoList = "SearchFromTodoList";

        public static string OnSignList = "OnSignList";

        public static string FirstConflict = "FirstConflict";

        public static string ConflictInMenu = "ConflictInMenu";
        public static string FirstMasterDataSync = "FirstMasterDataSync";
        public static string HistoryInLocalMode = "HistoryInLocalMode";

        public static string RelatedJobsInLocalMode = "RelatedJobsInLocalMode";
        public static string ItemDetailsInLocalMode = "ItemDetailsInLocalMode";
        public static string LocalInbox = "LocalInbox";
        public static string NewRequestWhenLocal = "NewRequestWhenLocal";
    }
}
