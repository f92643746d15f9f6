/*
 * Backs a popup that lists action cells and forwards whichever cell is tapped to the callback
 * supplied by the caller. In view mode it appends a Refresh action to the passed collection,
 * placing it in the grid slot after the last action, unless an action named Refresh is already
 * there.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Request.Models;
using TorveDor.Request.Repositories;
using TorveDor.Request.ViewModels;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Action = TorveDor.Request.Models.Action;

namespace TorveDor.Request.Controls.ViewModels
{
    public class OtherActionsViewModel : BasePopupViewModel, IOtherActionsViewModel
    {
        public OtherActionsViewModel(ObservableCollection<Action> actions, System.Action<Action> returnAction, CardMode mode)
        {
            // The caller's collection is used directly, so the Refresh entry added below also
            // appears in that same collection.
            Actions = actions;
            if (mode == CardMode.View)
            {
                // The name check stops repeated construction with the same collection from adding
                // a second Refresh.
                if (!Actions.Any(a => a.Name == "Refresh"))
                {
                    var col = 0;
                    var row = 0;
                    // The new slot follows the last item, with three columns per row: after an
                    // action at row 1, column 2 it wraps to row 2, column 0; with no actions it
                    // takes row 0, column 0.
                    if (actions.LastOrDefault() != null)
                    {
                        col = actions.LastOrDefault().Column + 1;
                        row = actions.LastOrDefault().Row;

                        if (col == 3)
                        {
                            col = 0;
                            row++;
                        }
                    }
                    Actions.Add(new Action()
                    {
                        Name = "Refresh",
                        Icon = SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.Refresh),
                        Caption = Translator.Translate("8746", "Refresh"),
                        Row = row,
                        Column = col
                    });
                }
            }
            _parentAction = returnAction;
            ActionTappedCommand = new Command<Action>(HandleActionTappedCommand);
            AnalyticsScreenName = "RequestOtherActions";
        }

        private readonly System.Action<Action> _parentAction;
        private ObservableCollection<Action> _actions;

        public ObservableCollection<Action> Actions
        {
            get => _actions;
            set
            {
                if (Equals(_actions, value)) return;
                _actions = value;
                RaisePropertyChanged(() => Actions);
            }
        }

        public string TitleLabel => Translator.Translate("5794", "Actions");

        #region Commands
        public System.Windows.Input.ICommand ActionTappedCommand { get; }

        private void HandleActionTappedCommand(Action cell)
        {
            // The tapped action is passed on unchanged; nothing happens if no callback was given.
            _parentAction?.Invoke(cell);
        }
        #endregion
    }
}
