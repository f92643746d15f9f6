/*
 * Runs a DocumentAction; goBackAfterwards defaults to false when callers leave it out.
 */
using TorveDor.Document.Models;

namespace TorveDor.Document.Controls.ViewModels
{
    public interface IActionBarActions
    {
        void ActionBarAction(DocumentAction action, bool goBackAfterwards = false);
    }
}
