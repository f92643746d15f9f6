/*
 * Builds the list of actions shown for a document and lays them out as a grid. Redraw filters the
 * document's actions by the current mode, which SetMode sets beforehand, and assigns their icons.
 * In view mode it also appends chat and refresh entries, then calls AlignActions. AlignActions
 * gives each action a row and column, builds matching row and column definitions and derives
 * ControlHeight from the row count. ActionCommand hands a tapped action to the IActionBarActions
 * callback given to the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.Synergy.Interfaces;
using TorveDor.Document.Constants;
using TorveDor.Document.Controls.Views;
using TorveDor.Document.Models;
using TorveDor.Document.ViewModels;
using Xamarin.Forms;

namespace TorveDor.Document.Controls.ViewModels
{
    public class DocumentActionsContainerViewModel : BaseUserControl<DocumentActionsContainerView>
    {
        /// <summary>
        /// Maximum number of actions per grid row; AlignActions wraps to a new row once this many
        /// columns are filled.
        /// </summary>
        private int _columnSpan = 3;
        public int ColumnSpan
        {
            get => _columnSpan;
            set
            {
                if (_columnSpan == value) return;

                _columnSpan = value;
                OnPropertyChanged();
            }
        }
        private ColumnDefinitionCollection _columns;
        public ColumnDefinitionCollection Columns
        {
            get => _columns;
            set
            {
                if (Equals(_columns, value)) return;

                _columns = value;
                OnPropertyChanged();
            }
        }
        private RowDefinitionCollection _rows;
        public RowDefinitionCollection Rows
        {
            get => _rows;
            set
            {
                if (Equals(_rows, value)) return;

                _rows = value;
                OnPropertyChanged();
            }
        }
        private double _controlHeight;
        public double ControlHeight
        {
            get => _controlHeight;
            set
            {
                if (_controlHeight == value) return;

                _controlHeight = value;
                OnPropertyChanged();
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        private bool _actionsHeaderVisible;
        public bool ActionsHeaderVisible
        {
            get => _actionsHeaderVisible;
            set
            {
                if (_actionsHeaderVisible == value) return;
                _actionsHeaderVisible = value;
                OnPropertyChanged();
            }
        }

        public string ActionsLabel => Translator.Translate("5794", "Actions");

        private ObservableCollection<DocumentAction> _actions;
        public ObservableCollection<DocumentAction> Actions
        {
            get => _actions;
            set
            {
                if (Equals(_actions, value)) return;
                _actions = value;
                OnPropertyChanged();
            }
        }
        private readonly IActionBarActions _parentActions;
        private readonly IApplicationInfo _applicationInfo;
        private Models.Document _currentDocument;
        private CardMode _mode;

        public DocumentActionsContainerViewModel(IActionBarActions actionsCallBack, ICoreApplicationInfo applicationInfo) : base()
        {
            _parentActions = actionsCallBack;
            // The argument must implement IApplicationInfo, or this cast throws
            // InvalidCastException.
            _applicationInfo = (IApplicationInfo)applicationInfo;
            ActionCommand = new Command<DocumentAction>(HandleActionCommand);
            // Starting with empty collections lets Redraw call Actions.Clear without a null check.
            Actions = new ObservableCollection<DocumentAction>();
            Rows = new RowDefinitionCollection();
            Columns = new ColumnDefinitionCollection();
        }

        /// <summary>
        /// Must be called before Redraw, since Redraw reads the mode to decide which actions are
        /// allowed.
        /// </summary>
        public void SetMode(CardMode mode)
        {
            _mode = mode;
        }

        public void AlignActions()
        {
            // With no actions, the previous Rows, Columns and ControlHeight are left as they were.
            if (Actions == null || !Actions.Any()) return;
            var rowIndex = 0;
            var columnIndex = 0;

            Rows = new RowDefinitionCollection();
            Rows.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            Columns = new ColumnDefinitionCollection();

            foreach (var action in Actions)
            {
                // Wrapping is checked before placing an action. With ColumnSpan 3, the fourth
                // action lands at row 1, column 0.
                if (columnIndex == ColumnSpan)
                {
                    columnIndex = 0;
                    rowIndex++;
                    Rows.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                }

                action.Row = rowIndex;
                action.Column = columnIndex;
                action.ColumnSpan = 1;

                // Columns only grow to the width of the first row. Two actions give two star
                // columns, not ColumnSpan columns.
                if (Columns.Count < ColumnSpan)
                    Columns.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                columnIndex++;
            }

            var lastAction = Actions.Last();
            // An action alone on the last row stretches across every column. With four actions and
            // ColumnSpan 3, the fourth gets span 3; with five, the last sits at column 1 and keeps
            // span 1.
            if (lastAction.Column == 0)
            {
                lastAction.ColumnSpan = Columns.Count;
            }
            // Replacing Actions with a new instance gives the setter's Equals check a different
            // reference, so the property change is raised and bindings pick up the new Row and
            // Column values.
            var temporaryCollection = new ObservableCollection<DocumentAction>();
            foreach (var documentAction in Actions)
            {
                temporaryCollection.Add(documentAction);
            }
            Actions = temporaryCollection;

            // Each row adds 72 to the height. Four actions over two rows give 144.
            ControlHeight = Rows.Count * 72;
        }

        /// <summary>
        /// A null document or a null action list returns early and leaves the current actions
        /// untouched.
        /// </summary>
        public void Redraw(Models.Document currentDocument, bool isVirtualDocument = false)
        {
            if (currentDocument == null || currentDocument.Actions == null) return;
            _currentDocument = currentDocument;

            // The existing collection is cleared in place; AlignActions swaps in a fresh instance
            // at the end.
            Actions.Clear();
            foreach (var action in _currentDocument.Actions)
            {
                // Actions with names not matched below are kept with whatever icon they already
                // carry; names match case-insensitively.
                var allowed = true;

                // Save is always excluded from the list.
                if ("Save".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    allowed = false;
                }
                else if ("Draft".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // Draft and Delete are kept only in edit mode.
                    allowed = _mode == CardMode.Edit;
                    // Icons are set on the document's own action objects, so these assignments
                    // change the document's actions.
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Draft);
                }
                else if ("Delete".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    allowed = _mode == CardMode.Edit;
                    action.Icon = SvgIconLoader.GetStream(CoreIcons.Delete);
                }
                else if ("Approve".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Approve);
                }
                else if ("Reject".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Reject);
                }
                else if ("Archive".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Archive);
                }
                else if ("Checkout".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Checkout);
                }
                else if ("Checkin".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Checkin);
                }
                else if ("Restore".Equals(action.Name, StringComparison.OrdinalIgnoreCase))
                {
                    action.Icon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Restore);
                }

                if (allowed) Actions.Add(action);
            }

            // The chat and refresh entries are created here rather than taken from the document.
            // Chat needs AllowChat; refresh is skipped for virtual documents.
            if (_mode == CardMode.View)
            {
                if (_applicationInfo.AllowChat)
                {
                    Actions.Add(new DocumentAction { Name = "AddToChat", Icon = SvgIconLoader.GetStream(CoreIcons.AddChat), Caption = Translator.Translate("43792", "Chat") });
                }

                if (!isVirtualDocument)
                {
                    Actions.Add(new DocumentAction { Name = "Refresh", Icon = SvgIconLoader.GetStream(CoreIcons.Refresh), Caption = Translator.Translate("8746", "Refresh") });
                }
            }
            // Counted after filtering, so a document whose only action is Save hides the header
            // outside view mode.
            ActionsHeaderVisible = Actions.Count > 0;

            AlignActions();
        }

        public ICommand ActionCommand { get; }

        private void HandleActionCommand(DocumentAction action)
        {
            DoAction(action);
        }
        private void DoAction(DocumentAction action)
        {
            // A null callback makes the tap a no-op.
            _parentActions?.ActionBarAction(action, false);
        }

    }

}
