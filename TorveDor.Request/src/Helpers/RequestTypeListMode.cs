/*
 * Chooses which request type list to load; GetRequestTypeList and GetRecentRequestTypeList take
 * it.
 */
namespace TorveDor.Request.Helpers
{
    public enum RequestTypeListMode
    {
        Normal,
        Calendar,
        PSA
    }
}
