/*
 * Two view mode enums, for the inbox and for requests, each offering List or Summary.
 */
namespace TorveDor.Request.ViewModels {
    public enum InboxViewMode { List, Summary }

    public enum RequestViewMode { List, Summary }
}
