/*
 * Shows the state of one progress step in a list cell. The constructor sets the step's index,
 * marks it busy, loads an OK icon stream and copies the first texts from a ProgressEventArgs, then
 * asks the view cell to fade in. Later events go through Update, which only overwrites labels with
 * non-blank text. SetDone ends the step by showing the done state, clearing busy and hiding the
 * sub label. Every setter raises a change notification only when its value changes.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Repositories;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class ProgressCellModel : BaseCellModel<ProgressCell>
    {
        private string _mainLabel;
        private string _subLabel;
        private bool _isBusy;
        private bool _isDoneVisible;
        private bool _hasSubLabel;
        private int _index;
        private Stream _okIcon;

        public ProgressCellModel(ProgressEventArgs args)
        {
            // Set properties
            Index = args.Index;

            // Busy is set before the first Update, so the cell starts in its working state until
            // SetDone turns it off.
            IsBusy = true;
            OkIcon = SvgIconLoader.GetStream(CoreIcons.OK);

            // Update cell
            Update(args);
            (GetViewCell() as ProgressCell)?.FadeIn();
        }

        public string MainLabel
        {
            get => _mainLabel;
            set
            {
                if (string.Equals(_mainLabel, value, System.StringComparison.Ordinal)) return;
                _mainLabel = value;
                OnPropertyChanged();
            }
        }

        public string SubLabel
        {
            get => _subLabel;
            set
            {
                if (string.Equals(_subLabel, value, System.StringComparison.Ordinal)) return;
                _subLabel = value;
                OnPropertyChanged();
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool IsDoneVisible
        {
            get => _isDoneVisible;
            set
            {
                if (_isDoneVisible == value) return;
                _isDoneVisible = value;
                OnPropertyChanged();
            }
        }

        public bool HasSubLabel
        {
            get => _hasSubLabel;
            set
            {
                if (_hasSubLabel == value) return;
                _hasSubLabel = value;
                OnPropertyChanged();
            }
        }

        public int Index
        {
            get => _index;
            set
            {
                if (_index == value) return;
                _index = value;
                OnPropertyChanged();
            }
        }

        public Stream OkIcon
        {
            get => _okIcon;
            set
            {
                // Stream does not override Equals, so this compares references.
                if (Equals(_okIcon, value)) return;
                _okIcon = value;
                OnPropertyChanged();
            }
        }

        [ExcludeFromCodeCoverage]
        public void Update(ProgressEventArgs args)
        {
            // Blank text leaves the earlier label in place. If main "Sync" is followed by an
            // update with main "" and sub "Orders", the cell shows "Sync" over "Orders".
            if (!string.IsNullOrWhiteSpace(args.ProgressMainText)) MainLabel = args.ProgressMainText;
            if (!string.IsNullOrWhiteSpace(args.ProgressSubText)) SubLabel = args.ProgressSubText;
            // This is derived from the stored SubLabel rather than from args, so a sub label from
            // an earlier event still counts.
            HasSubLabel = !string.IsNullOrEmpty(SubLabel);
        }

        [ExcludeFromCodeCoverage]
        public void SetDone()
        {
            IsDoneVisible = true;
            IsBusy = false;
            // Only the flag is cleared, and the SubLabel text stays. A later Update recomputes the
            // flag from that text and can show the sub label again.
            HasSubLabel = false;
            (GetViewCell() as ProgressCell)?.FadeDone();
        }
    }
}
