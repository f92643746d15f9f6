/*
 * Backs one row of a request history list bound to OpportunityHistoryCellView. The constructor
 * fills the row from a RequestListItem and its position, SetEnabled switches the text color
 * between two application resource colors, and a tap on the row runs ActionCommand, which raises
 * ActionTapped for any subscriber. Setters notify only when the value actually changes.
 */
using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Request.Enums;
using TorveDor.Request.Models;
using Calvetro.Synergy.Cells.CellViews;
using Calvetro.Synergy.Helpers.Enums;
using PropertyChanged;
using Xamarin.Forms;

namespace Calvetro.Synergy.Cells.CellModels
{
    public class OpportunityHistoryCellModel : BaseCellModel<OpportunityHistoryCellView>
    {
        private string index;
        private string status;
        private string date;
        private string stepName;
        private Color textColor;
        private Guid requestID;
        private Guid _actionParameter;

        public OpportunityHistoryCellModel(RequestListItem listItem, int index)
        {
            // StepName takes the item's RequestType and Date takes SortDate reduced to a date by
            // DateHelper; RequestID is not set here and stays Guid.Empty until assigned.
            Status = listItem.Status;
            StepName = listItem.RequestType;
            Date = DateHelper.DateOnlyFromDate(listItem.SortDate);
            ActionCommand = new Command(HandleActionCommand);
            // The position is stored as text, so index 3 becomes "3".
            Index = index.ToString();
        }
        
        /// <summary>
        /// Enabled rows use the BlueMedium resource and others NeutralSuperDark; both lookups go
        /// through Application.Current and cast the resource to Color, which fails if the entry
        /// holds another type.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (enabled)
            {
                TextColor = (Color)Application.Current.Resources["BlueMedium"];
                return;
            }
            
            TextColor = (Color)Application.Current.Resources["NeutralSuperDark"];
        }
        
        public string Index { 
            get { return index;  } 
            set {
                if (index == value) return;
                index = value;
                OnPropertyChanged(nameof(Index));
            } 
        }
        
        public string Status { 
            get { return status;  } 
            set {
                if (status == value) return;
                status = value;
                OnPropertyChanged(nameof(Status));
            } 
        }
        
        public string Date { 
            get { return date;  } 
            set {
                if (date == value) return;
                date = value;
                OnPropertyChanged(nameof(Date));
            } 
        }
        
        public string StepName { 
            get { return stepName;  } 
            set {
                if (stepName == value) return;
                stepName = value;
                OnPropertyChanged(nameof(StepName));
            } 
        }
        
        public Color TextColor { 
            get { return textColor;  } 
            set {
                if (textColor == value) return;
                textColor = value;
                OnPropertyChanged(nameof(TextColor));
            } 
        }
        
        public Guid RequestID { 
            get { return requestID;  } 
            set {
                if (requestID == value) return;
                requestID = value;
                OnPropertyChanged(nameof(RequestID));
            } 
        }

        public ICommand ActionCommand { get; }
        
        public event EventHandler ActionTapped;
        
        public void HandleActionCommand()
        {
            // The sender is this model and the event args are null, so handlers must identify the
            // row from the sender; with no subscribers the tap does nothing.
            ActionTapped?.Invoke(this, null);
        }
        
        
    }
}
