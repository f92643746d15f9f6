/*
 * Four remark editor states, from normal and new through read-only and frozen.
 */
namespace TorveDor.Request.Helpers
{
    public enum RemarkEditorMode
    {
        Normal,
        New,
        ReadOnly,
        Frozen
    }
}
