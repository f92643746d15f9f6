/*
 * Drives the action bar under a request card. Redraw sorts the request's actions into three
 * groups: the next step, matched by the current stage's name; the reject action; and the rest,
 * which get grid positions and also feed the actions popup. Every chosen action goes back to the
 * owner through IActionBarActions, except Refresh, which has its own owner call. Redraw and the
 * popup use the mode last passed to SetMode.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using TorveDor.Request.Controls.Views;
using TorveDor.Request.ViewModels;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using Action = TorveDor.Request.Models.Action;

namespace TorveDor.Request.Controls.ViewModels
{
    /// <summary>
    /// The bar under a request card: the step the current stage waits for, Reject, and the other
    /// actions the server offers, each handed to the card that owns the bar.
    /// </summary>
    public class ActionBarViewModel : BaseUserControl<ActionBarView, ActionBarViewTablet>
    {
        private readonly IActionBarActions _owner;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Starts in View mode, so a Redraw before any SetMode call shows the bottom area.
        /// </summary>
        private CardMode _mode = CardMode.View;
        private Action _nextAction;
        private Action _rejectAction;

        public ActionBarViewModel(IActionBarActions owner, INavigationService navigationService)
        {
            _owner = owner;
            _navigationService = navigationService;

            // The next step awaits the owner, while Reject and the other actions are
            // fire-and-forget calls with an empty second argument.
            NextActionCommand = new Command(async () =>
            {
                if (_nextAction != null)
                {
                    await _owner.ActionBarNextAction(_nextAction);
                }
            });
            RejectCommand = new Command(() =>
            {
                if (_rejectAction != null)
                {
                    _owner.ActionBarAction(_rejectAction, string.Empty);
                }
            });
            ActionCommand = new Xamarin.Forms.Command<Action>(HandleOtherAction);
            ActionsButton = new IconLabelButtonViewModel(SvgIconLoader.GetStream(CoreIcons.VerticalDots), string.Empty)
            {
                Command = new Command(ShowOtherActions)
            };
            OtherActions = new ObservableCollection<Action>();
        }

        public bool IsBottomVisible { get; set; }
        public bool IsNextActionVisible { get; set; }
        public bool HasNextAction { get; set; }
        public bool IsNextActionLabelVisible { get; set; }
        public string NextActionLabel { get; set; }
        public Color NextActionColor { get; set; }
        public Stream NextActionIcon { get; set; }
        public bool IsRejectVisible { get; set; }
        public Stream RejectIcon => SvgIconLoader.GetStream(CoreIcons.Cancel);
        public string RejectLabel => Translator.Translate("2412", "Reject");
        public bool ActionsHeaderVisible { get; set; }
        public string ActionsLabel => Translator.Translate("5794", "Actions");
        public IconLabelButtonViewModel ActionsButton { get; }
        public ObservableCollection<Action> OtherActions { get; set; }

        public ICommand NextActionCommand { get; }
        public ICommand RejectCommand { get; }
        public ICommand ActionCommand { get; }

        public void SetMode(CardMode mode)
        {
            _mode = mode;
            IsBottomVisible = mode == CardMode.View;
        }

        /// <summary>
        /// The next step is the action named after the current stage; a finished or rejected
        /// request shows its state as text instead.
        /// </summary>
        public void Redraw(Models.Request request)
        {
            if (request == null)
            {
                return;
            }

            // The stage match is exact and case-sensitive: a stage named 'Approve' picks the
            // action 'Approve' but not 'approve'. With no current stage there is no next step.
            _nextAction = request.CurrentStage == null ? null : request.Actions.FirstOrDefault(a => request.CurrentStage.Name.Equals(a.Name));
            // Reject is matched ignoring case, unlike the stage match above.
            _rejectAction = request.Actions.FirstOrDefault(a => "Reject".Equals(a.Name, StringComparison.OrdinalIgnoreCase));

            HasNextAction = _nextAction != null;
            // The status text shows only when there is no next step and the request is finished or
            // rejected. If both flags are set, the rejected branch below wins.
            IsNextActionLabelVisible = !HasNextAction && (request.IsCompleted || request.IsRejected);
            if (HasNextAction)
            {
                NextActionLabel = _nextAction.Caption;
                // An action without its own icon gets the check icon.
                NextActionIcon = _nextAction.Icon ?? SvgIconLoader.GetStream(CoreIcons.OK);
            }
            else if (request.IsRejected)
            {
                NextActionLabel = Translator.Translate("5207", "Rejected");
                NextActionColor = Color.Red;
            }
            else if (request.IsCompleted)
            {
                NextActionLabel = Translator.Translate("10813", "Completed");
                NextActionColor = Color.Green;
            }

            IsNextActionVisible = HasNextAction || IsNextActionLabelVisible;
            IsRejectVisible = _rejectAction != null;

            // Everything that is neither the next step nor Reject goes to the other-actions grid,
            // except MarkAsRead, which is never offered. The first two exclusions compare by
            // reference.
            var others = request.Actions.Where(a => a != _nextAction && a != _rejectAction && !"MarkAsRead".Equals(a.Name)).ToList();
            for (var i = 0; i < others.Count; i++)
            {
                // Lays the actions out three per row: index 4 goes to row 1, column 1, and index 6
                // goes to row 2, column 0.
                others[i].Row = i / 3;
                others[i].Column = i % 3;
            }
            // A new collection replaces the old one instead of being refilled.
            OtherActions = new ObservableCollection<Action>(others);
            ActionsHeaderVisible = others.Count > 0;
            IsBottomVisible = _mode == CardMode.View;
        }

        private void ShowOtherActions()
        {
            // The popup gets its own copy of the list, so a later Redraw does not change an open
            // popup's items. Its choices come back through HandleOtherAction.
            var popup = new OtherActionsViewModel(new ObservableCollection<Action>(OtherActions), HandleOtherAction, _mode);
            _navigationService.ShowPopUp<IOtherActionsViewModel>(popup);
        }

        private void HandleOtherAction(Action action)
        {
            if (action == null)
            {
                return;
            }

            // Refresh goes to the owner's refresh call instead of being sent as an action. The
            // name match is case-sensitive.
            if ("Refresh".Equals(action.Name))
            {
                _owner.ActionBarRefresh();
            }
            else
            {
                _owner.ActionBarAction(action, string.Empty);
            }
        }
    }
}
