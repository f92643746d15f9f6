/*
 * Enumerations of the modes a remark editor and a remarks card can be in.
 */
using CyveTix.App.Controls.ViewModels;
using TorveDor.Survey.Repositories;

namespace TorveDor.Survey.Helpers
{
    public enum RemarkEditorMode
    {
        Normal,
        New,
        ReadOnly,
        Frozen
    }

    public enum RemarksCardMode
    {
        None,
        View,
        Edit,
    }
}
