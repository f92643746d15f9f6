using CyveTix.App.Constants;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Calvetro.FieldService.Constants;
using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
    public class ConflictCellModel : BaseCellModel<ConflictCell>
    {
        public event EventHandler ActionTapped;

        public event EventHandler<ToDoItem> Tapped;

        public ConflictCellModel(ToDoItem item, bool hasMaincardData)
        {
            Item = item;
            SubText = item.AccountName;
            // The date and both times are formatted from the item once, here; later changes to the
            // item's dates do not reach these strings.
            SmallDate = DateHelper.VeryShortDateFromDate(item.StartDate);
            StartTime = DateHelper.TimeOnlyFromDate(item.StartDate);
            EndTime = DateHelper.TimeOnlyFromDate(item.EndDate);
            // Utilities.GetHexColor turns the item's stored colour value into a Xamarin Color.
            RequestColor = Utilities.GetHexColor(item.RequestColor);
            ActionsTappedCommand = new Command(HandleActionsTapped);
            TappedCommand = new Command(HandleTappedCommand);
        }

        /// <summary>
        /// Only defers to the base class, which keeps an override point for work done when the row
        /// appears.
        /// </summary>
        public override void OnCellAppearing()
        {
            base.OnCellAppearing();
        }

        private string _subText;

        public string SubText
        {
            get { return _subText; }
            set
            {
                if (string.Equals(_subText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subText = value;
                OnPropertyChanged(nameof(SubText));
            }
        }

        private ToDoItem _item;

        public ToDoItem Item
        {
            get { return _item; }
            set
            {
                if (Equals(_item, value))
                { return; }

                _item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        private string _startTime;

        public string StartTime
        {
            get { return _startTime; }
            set
            {
                if (string.Equals(_startTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        private string _endTime;

        public string EndTime
        {
            get { return _endTime; }
            set
            {
                if (string.Equals(_endTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        private Color _requestColor;

        public Color RequestColor
        {
            get { return _requestColor; }
            set
            {
                if (_requestColor == value)
                {
                    return;
                }

                _requestColor = value;
                OnPropertyChanged(nameof(RequestColor));
            }
        }

        private string _smallDate;

        public string SmallDate
        {
            get { return _smallDate; }
            set
            {
                if (string.Equals(_smallDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                _smallDate = value;
                OnPropertyChanged(nameof(SmallDate));
            }
        }

        public Stream ActionIcon
        {
            // Loads the icon through the loader on every read, passing this class's type, rather
            // than keeping a stream.
            get => SvgIconLoader.GetStream(GetType(), FieldServiceIcons.CircleLamp);
        }

        private ICommand _actionsTappedCommand;

        public ICommand ActionsTappedCommand
        {
            get { return _actionsTappedCommand; }
            set
            {
                if (Equals(_actionsTappedCommand, value))
                {
                    return;
                }

                _actionsTappedCommand = value;
                OnPropertyChanged(nameof(ActionsTappedCommand));
            }
        }

        private ICommand _tappedCommand;

        public ICommand TappedCommand
        {
            get { return _tappedCommand; }
            set
            {
                if (Equals(_tappedCommand, value))
                {
                    return;
                }

                _tappedCommand = value;
                OnPropertyChanged(nameof(TappedCommand));
            }
        }

        public void HandleTappedCommand()
        {
            // Passes Item as the event argument so subscribers get the to-do directly and do not
            // have to cast the sender.
            Tapped?.Invoke(this, Item);
        }

        public void HandleActionsTapped()
        {
            // The EventArgs argument is null, so handlers must not dereference it.
            ActionTapped?.Invoke(this, null);
        }
    }
}
