using System;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using TorveDor.Opportunity.Cells.CellViews;
using TorveDor.Request.Models;
using Xamarin.Forms;

namespace Calvetro.Synergy.Cells.CellModels
{
	/// <summary>
	/// Used to define an opportunity history cell
	/// </summary>
	public class OpportunityHistoryCellModel : BaseCellModel<OpportunityHistoryCellView>
	{
		private string _index;
		
		/// <summary>
		/// Index of the opportunity history request
		/// </summary>
		public string Index
		{
			get { return _index; }
			set
			{
				// Ordinal comparison means only an calvetro change of characters raises
				// PropertyChanged. This keeps bound labels from refreshing when the same text is
				// assigned again.
				if (string.Equals(_index, value, StringComparison.Ordinal))
				{
					return;
				}
				_index = value;
				InvokePropertyChanged(nameof(Index));
			}
		}

		private string _status;

		/// <summary>
		/// Status of the opportunity history request
		/// </summary>
		public string Status
		{
			get { return _status; }
			set
			{
				if (string.Equals(_status, value, StringComparison.Ordinal))
				{
					return;
				}
				_status = value;
				InvokePropertyChanged(nameof(Status));
			}
		}

		private string _date;

		/// <summary>
		/// Date of the opportunity history request
		/// </summary>
		public string Date
		{
			get { return _date; }
			set
			{
				if (string.Equals(_date, value, StringComparison.Ordinal))
				{
					return;
				}
				_date = value;
				InvokePropertyChanged(nameof(Date));
			}
		}

		private string _stepName;

		/// <summary>
		/// Step name of the opportunity history request
		/// </summary>
		public string StepName
		{
			get { return _stepName; }
			set
			{
				if (string.Equals(_stepName, value, StringComparison.Ordinal))
				{
					return;
				}
				_stepName = value;
				InvokePropertyChanged(nameof(StepName));
			}
		}

		private Color _textColor;

		/// <summary>
		/// Text color of the opportunity history cell
		/// </summary>
		public Color TextColor
		{
			get => _textColor;
			set
			{
				if (_textColor == value)
				{
					return;
				}
				_textColor = value;
				InvokePropertyChanged(nameof(TextColor));
			}
		}

		/// <summary>
		/// RequestID is backed by this field. The constructor never sets it, so it stays Guid.Empty
		/// until a caller assigns it.
		/// </summary>
		private Guid _actionParameter;

		/// <summary>
		/// Tracking Id for task
		/// </summary>
		public Guid RequestID
		{
			get => _actionParameter;
			set
			{
				if (_actionParameter == value)
				{
					return;
				}
				_actionParameter = value;
				InvokePropertyChanged(nameof(RequestID));
			}
		}

		/// <summary>
		/// Opportunity history event action command
		/// </summary>
		public ICommand ActionCommand { get; }

		/// <summary>
		/// Triggers when opportunity history event occurs
		/// </summary>
		public event EventHandler ActionTapped;


		/// <summary>
		/// Index is the zero-padded-free text of the position, so 3 becomes "3". TextColor keeps
		/// its default until SetEnabled is called.
		/// </summary>
		public OpportunityHistoryCellModel(RequestListItem listItem, int index)
		{
			Status = listItem.Status;
			StepName = listItem.RequestType;
			// SortDate is reduced to a date-only string, so the cell shows no time of day.
			Date = DateHelper.DateOnlyFromDate(listItem.SortDate);
			ActionCommand = new Command(HandleActionCommand);
			Index = index.ToString();
		}

		public void SetEnabled(bool enabled)
		{
			if(enabled)
			{ 
				// Both colors come from application resources. A missing key or a non-Color value
				// throws here.
				TextColor = (Color)Application.Current.Resources["BlueMedium"]; }
			else
			{
				TextColor = (Color)Application.Current.Resources["NeutralSuperDark"];
			}
		}

		/// <summary>
		/// Handles the opportunity history cell action
		/// </summary>
		public void HandleActionCommand()
		{
		// Handlers receive this cell as sender and null arguments, so they must read data from the
		// sender rather than from the event arguments.
		ActionTapped?.Invoke(this, null);
		}

	}
}
