/*
 * Three involvement values that request list and summary queries accept as an optional filter.
 */
namespace TorveDor.Request.Helpers
{
    public enum Involvement
    {
        Person,
        Workflow,
        Creator
    }
}
