/*
 * Presents one expense request as a bindable row for ExpenseListCell. The constructor fills it
 * from a RequestListItem and picks a status colour from the application resources.
 * UpdateWithRequest later overwrites the description, amount, account and project from a full
 * Request. Every setter raises a change notification only when the value really differs, so
 * repeating an update with the same data leaves bound views untouched. Both paths show or hide the
 * account and project rows through the same two private helpers.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xamarin.Forms;

using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using CyveTix.App.ViewModels;
using CyveTix.Synergy.DataModels;
using TorveDor.Request.Models;
using TorveDor.Expense.Constants;
using TorveDor.Expense.Cells.CellViews;


namespace TorveDor.Expense.Cells.CellModels
{
	public class ExpenseListCellModel : BaseCellModel<ExpenseListCell>
	{
		private bool statusVisible;

		public bool StatusVisible
		{
			get => this.statusVisible;
			set
			{
				if (this.statusVisible == value) return;
				this.statusVisible = value;
				this.OnPropertyChanged();
			}
		}

		private bool accountVisible;

		public bool AccountVisible
		{
			get => this.accountVisible;
			set
			{
				if (this.accountVisible == value) return;
				this.accountVisible = value;
				this.OnPropertyChanged();
			}
		}

		private bool isProjectVisible;

		public bool IsProjectVisible
		{
			get => this.isProjectVisible;
			set
			{
				if (this.isProjectVisible == value) return;
				this.isProjectVisible = value;
				this.OnPropertyChanged();
			}
		}

		private Color statusColor;
		
		public Color StatusColor
		{
			get => this.statusColor;
			set
			{
				if (this.statusColor == value) return;
				this.statusColor = value;
				this.OnPropertyChanged();
			}
		}

		private string amountValue;
		
		public string AmountValue
		{
			get => this.amountValue;
			set
			{
				// Ordinal comparison means a value that differs only by letter case still counts
				// as a change and raises a notification.
				if (string.Equals(this.amountValue, value, StringComparison.Ordinal)) return;
				this.amountValue = value;
				this.OnPropertyChanged();
			}
		}

		private string currency;
		
		public string Currency
		{
			get => this.currency;
			set
			{
				if (string.Equals(this.currency, value, StringComparison.Ordinal)) return;
				this.currency = value;
				this.OnPropertyChanged();
			}
		}

		private string statusDescription;
		
		public string StatusDescription
		{
			get => this.statusDescription;
			set
			{
				if (string.Equals(this.statusDescription, value, StringComparison.Ordinal)) return;
				this.statusDescription = value;
				this.OnPropertyChanged();
			}
		}

		private string description;
		
		public string Description
		{
			get => this.description;
			set
			{
				if (string.Equals(this.description, value, StringComparison.Ordinal)) return;
				this.description = value;
				this.OnPropertyChanged();
			}
		}

		private string projectName;
		
		public string ProjectName
		{
			get => this.projectName;
			set
			{
				if (string.Equals(this.projectName, value, StringComparison.Ordinal)) return;
				this.projectName = value;
				this.OnPropertyChanged();
			}
		}

		private string accountName;
		
		public string AccountName
		{
			get => this.accountName;
			set
			{
				if (string.Equals(this.accountName, value, StringComparison.Ordinal)) return;
				this.accountName = value;
				this.OnPropertyChanged();
			}
		}

		private Guid requestId;

		public Guid RequestId
		{
			get => this.requestId;
			set
			{
				if (this.requestId == value) return;
				this.requestId = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Each read of these three properties calls SvgIconLoader.GetStream again, resolving the
		/// icon relative to the runtime type of this model.
		/// </summary>
		public Stream ExpensesIcon => SvgIconLoader.GetStream(this.GetType(), ExpenseIcons.Expense);
		public Stream AccountIcon => SvgIconLoader.GetStream(this.GetType(), ExpenseIcons.Account);
		public Stream ProjectIcon => SvgIconLoader.GetStream(this.GetType(), ExpenseIcons.Project);

		public ExpenseListCellModel(RequestListItem item)
		{
			this.RequestId = item.RequestId;
			this.Description = item.Description;
			this.StatusDescription = item.Status;
			// "F" uses the current culture's default number of decimals, so 12.5 becomes "12.50"
			// where that default is two.
			this.AmountValue = item.Amount.ToString("F") ?? "";
			this.Currency = item.CurrencyCode;

			// Order matters here: 2 and 5 are tested before the range check, so 3, 4 and 6 upward
			// turn green while 5 stays blue. Values 0, 1 and negatives fall through to yellow.
			// Every branch makes the status visible.
			if (item.StatusId == 2)
			{
				// The cast expects each of these resource keys to hold a Color value.
				this.StatusColor = (Color) Application.Current.Resources["RedMedium"];
				this.StatusVisible = true;
			}
			else if (item.StatusId == 5)
			{
				this.StatusColor = (Color) Application.Current.Resources["BlueMedium"];
				this.StatusVisible = true;
			}
			else if (item.StatusId >= 3)
			{
				this.StatusColor = (Color) Application.Current.Resources["GreenMedium"];
				this.StatusVisible = true;
			}
			else
			{
				this.StatusColor = (Color) Application.Current.Resources["Yellow"];
				this.StatusVisible = true;
			}


			this.SetProjectName(item.Project);
			this.SetAccountName(item.AccountName);
		}

		/// <summary>
		/// Only properties named exactly Amount, AccountID or ProjectNumber are read. The status,
		/// currency and request id keep their constructor values.
		/// </summary>
		public void UpdateWithRequest(Request.Models.Request request)
		{
			this.Description = request.Description?.Value;
			if (request.RequestProperties != null)
			{
				foreach (var p in request.RequestProperties)
				{
					if ("Amount".Equals(p.Name))
					{
						var requestProperty = p.RelatedProperty;
						// An Amount property that is not typed as double? leaves AmountValue
						// unchanged.
						var doubleProperty = p as RequestProperty<double?>;
						if (doubleProperty != null)
						{
							if (doubleProperty.Value.HasValue)
							{
								// The related property's raw value is prefixed to the formatted
								// number: raw value R with 12.5 gives "R 12.50", and a missing
								// value gives "R 0.00".
								this.AmountValue = $"{requestProperty.RawValue} {doubleProperty.Value:F}";
							}
							else
							{
								this.AmountValue = $"{requestProperty.RawValue} {0:F}";
							}
						}
					}
					

					if ("AccountID".Equals(p.Name))
						this.SetAccountName(p.ToString());

					if ("ProjectNumber".Equals(p.Name))
						this.SetProjectName(p.ToString());
				}
			}
		}

		private void SetAccountName(string accountName)
		{
			// Blank or whitespace input only hides the row; the name stored earlier is kept.
			if (string.IsNullOrWhiteSpace(accountName))
			{
				this.AccountVisible = false;
			}
			else
			{
				this.AccountVisible = true;
				this.AccountName = accountName;
			}
		}

		private void SetProjectName(string projectName)
		{
			if (string.IsNullOrWhiteSpace(projectName))
			{
				this.IsProjectVisible = false;
			}
			else
			{
				this.IsProjectVisible = true;
				this.ProjectName = projectName;
			}
		}
	}
}
