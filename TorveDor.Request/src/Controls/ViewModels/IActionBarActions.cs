/*
 * Callbacks for action bar commands: a run with an optional go-back flag, an awaitable next
 * action, and a refresh.
 */
using System;
using System.Threading.Tasks;

namespace TorveDor.Request.Controls.ViewModels
{
    public interface IActionBarActions
    {
        void ActionBarAction(Models.Action action, string actionId, bool goBackAfterwards = false);
        Task ActionBarNextAction(Models.Action action);
        void ActionBarRefresh();
    }
}
