/*
 * Presents one DocumentListItem as a list row with a trimmed subject, a date, a type icon and an
 * action button. The action button's colour and icon are set by SetDownloaded or SetAction and
 * stay at their defaults until one of them is called. Taps go through two commands to
 * ActionTappedEvent and CellTappedEvent, each carrying the stored item. Both handlers check
 * IsEnabled, and SetBusy switches IsEnabled and IsBusy together, so taps are ignored while the row
 * is busy.
 */
using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using TorveDor.Document.Constants;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class FSDocumentCellModel : BaseCellModel<FSDocumentCell>
    {
        /// <summary>
        /// Kept for the lifetime of the row so that both tap events always carry the item the row
        /// was built from.
        /// </summary>
        private readonly DocumentListItem _dli;

        private string _subject;

        public string Subject
        {
            get { return _subject; }
            set
            {
                if (string.Equals(_subject, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        private string _dateText;

        public string DateText
        {
            get { return _dateText; }
            set
            {
                if (string.Equals(_dateText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dateText = value;
                OnPropertyChanged(nameof(DateText));
            }
        }

        private Stream _actionIcon;

        public Stream ActionIcon
        {
            get { return _actionIcon; }
            set
            {
                if (Equals(_actionIcon, value))
                {
                    return;
                }

                _actionIcon = value;
                OnPropertyChanged(nameof(ActionIcon));
            }
        }

        private Stream _documentIcon;

        public Stream DocumentIcon
        {
            get { return _documentIcon; }
            set
            {
                if (Equals(_documentIcon, value))
                {
                    return;
                }

                _documentIcon = value;
                OnPropertyChanged(nameof(DocumentIcon));
            }
        }

        private Color _actionColor;

        public Color ActionColor
        {
            get { return _actionColor; }
            set
            {
                if (_actionColor == value)
                {
                    return;
                }

                _actionColor = value;
                OnPropertyChanged(nameof(ActionColor));
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public event EventHandler<DocumentListItem> ActionTappedEvent;

        public event EventHandler<DocumentListItem> CellTappedEvent;

        public FSDocumentCellModel(DocumentListItem item)
        {
            ActionTapped = new Command(HandleAction);
            CellTapped = new Command(HandleCellTapped);
            // Starts enabled so that taps work before any SetBusy call.
            IsEnabled = true;
            _dli = item;
            // A null subject leaves Subject null instead of throwing; otherwise whitespace is
            // trimmed, so "  Report " becomes "Report".
            if (_dli.Subject != null)
            {
                Subject = _dli.Subject.Trim();
            }

            DateText = DateHelper.DateOnlyFromDate(_dli.Date);
            // Uses the camera icon only when an offline document exists and its TypeName is
            // exactly "OfflinePhoto" (case-sensitive). TypeName must not be null when
            // OffLineDocument is set, because Equals is called on it. Every other document gets
            // the generic document icon.
            if (item.OffLineDocument != null && item.OffLineDocument.TypeName.Equals("OfflinePhoto"))
            {
                DocumentIcon = SvgIconLoader.GetStream(typeof(CoreIcons), CoreIcons.Camera);
            }
            else
            {
                DocumentIcon = SvgIconLoader.GetStream(typeof(DocumentIcons), DocumentIcons.Document);
            }
        }

        private ICommand _actionTapped;

        public ICommand ActionTapped
        {
            get { return _actionTapped; }
            set
            {
                if (Equals(_actionTapped, value))
                {
                    return;
                }

                _actionTapped = value;
                OnPropertyChanged(nameof(ActionTapped));
            }
        }

        private ICommand _cellTapped;

        public ICommand CellTapped
        {
            get { return _cellTapped; }
            set
            {
                if (Equals(_cellTapped, value))
                {
                    return;
                }

                _cellTapped = value;
                OnPropertyChanged(nameof(CellTapped));
            }
        }

        /// <summary>
        /// A disabled row drops the tap silently instead of queueing it.
        /// </summary>
        private void HandleCellTapped()
        {
            if (IsEnabled)
            {
                CellTappedEvent?.Invoke(this, _dli);
            }
        }

        private void HandleAction(object obj)
        {
            if (IsEnabled)
            {
                ActionTappedEvent?.Invoke(this, _dli);
            }
        }

        /// <summary>
        /// True shows the check icon in the "SecundaryAccentColor" resource; false shows the
        /// download icon in "AccentColor". Both casts require those resources to hold Colors.
        /// </summary>
        public void SetDownloaded(bool downloaded)
        {
            if (downloaded)
            {
                ActionColor = (Color)Application.Current.Resources["SecundaryAccentColor"];
                ActionIcon = SvgIconLoader.GetStream(GetType(), FieldServiceIcons.CircleOK);
            }
            else
            {
                ActionColor = (Color)Application.Current.Resources["AccentColor"];
                ActionIcon = SvgIconLoader.GetStream(GetType(), FieldServiceIcons.CircleDownload);
            }
        }

        /// <summary>
        /// Lets the caller set any colour and icon directly, bypassing the resource lookups in
        /// SetDownloaded.
        /// </summary>
        public void SetAction(Color color, Stream iconStream)
        {
            ActionColor = color;
            ActionIcon = iconStream;
        }

        /// <summary>
        /// For example, SetBusy(true) sets IsEnabled to false and IsBusy to true, so both tap
        /// handlers ignore input until SetBusy(false) reverses the two flags.
        /// </summary>
        public void SetBusy(bool busy)
        {
            IsEnabled = !busy;
            IsBusy = busy;
        }
    }
}
