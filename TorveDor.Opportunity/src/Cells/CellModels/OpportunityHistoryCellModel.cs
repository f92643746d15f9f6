/*
 * Backs one row of a request history list. The constructor copies the status, request type and
 * sort date from a RequestListItem, stores the row position as text and wires ActionCommand. Every
 * property setter returns early when the new value equals the stored one, so OnPropertyChanged
 * fires only on real changes. SetEnabled switches the text colour between two application
 * resources. A tap routed through ActionCommand is re-raised as the ActionTapped event for whoever
 * owns the cell.
 */
using System;
using System.Windows.Input;
using TorveDor.Opportunity.Cells.CellViews;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Models;
using Xamarin.Forms;

namespace TorveDor.Opportunity.Cells.CellModels
{
    public class OpportunityHistoryCellModel : BaseCellModel<OpportunityHistoryCellView>
    {
        public OpportunityHistoryCellModel(RequestListItem listItem, int index)
        {
            Status = listItem.Status;
            StepName = listItem.RequestType;
            // Date is a string, so SortDate goes through DateHelper.DateOnlyFromDate instead of
            // being stored as a date value.
            Date = DateHelper.DateOnlyFromDate(listItem.SortDate);
            ActionCommand = new Command(HandleActionCommand);
            // The position is kept as text for display, so index 3 becomes "3".
            Index = index.ToString();
        }

        string _Index;
        public string Index
        {
            get { return _Index; }
            set
            {
                // Ordinal comparison makes two nulls or identical strings count as unchanged,
                // which skips a redundant change notification.
                if (string.Equals(_Index, value, StringComparison.Ordinal))
                    return;

                _Index = value;
                OnPropertyChanged();
            }
        }

        string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                if (string.Equals(_Status, value, StringComparison.Ordinal))
                    return;

                _Status = value;
                OnPropertyChanged();
            }
        }

        string _Date;
        public string Date
        {
            get { return _Date; }
            set
            {
                if (string.Equals(_Date, value, StringComparison.Ordinal))
                    return;

                _Date = value;
                OnPropertyChanged();
            }
        }

        string _StepName;
        public string StepName
        {
            get { return _StepName; }
            set
            {
                if (string.Equals(_StepName, value, StringComparison.Ordinal))
                    return;

                _StepName = value;
                OnPropertyChanged();
            }
        }

        Color _TextColor;
        public Color TextColor
        {
            get { return _TextColor; }
            set
            {
                if (_TextColor == value)
                    return;

                _TextColor = value;
                OnPropertyChanged();
            }
        }

        Guid _RequestID;
        /// <summary>
        /// The constructor never sets this, so it keeps its default until a caller assigns it.
        /// </summary>
        public Guid RequestID
        {
            get { return _RequestID; }
            set
            {
                if (_RequestID == value)
                    return;

                _RequestID = value;
                OnPropertyChanged();
            }
        }

        public ICommand ActionCommand { get; }

        /// <summary>
        /// Both resource keys must exist and hold Color values, or the lookup or cast throws.
        /// Assigning through TextColor notifies bindings only when the colour actually differs.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (enabled)
                TextColor = (Color)Application.Current.Resources["BlueMedium"];
            else
                TextColor = (Color)Application.Current.Resources["NeutralSuperDark"];
        }

        public event EventHandler ActionTapped;

        public void HandleActionCommand()
        {
            // Sends null instead of EventArgs, so handlers must not read the second argument; with
            // no subscribers the call does nothing.
            ActionTapped?.Invoke(this, null);
        }
    }
}
