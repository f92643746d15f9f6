/*
 * Wraps a Solution for a browser list cell bound to the ProblemBrowserCell view. The constructor
 * copies the solution's ID, code and description into notifying properties and keeps the object
 * itself in BrowserItem.
 */
using System;

using Calvetro.FieldService.Controls.Cells;
using Calvetro.FieldService.Models;

using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.CellModels
{
	public class SolutionBrowserCellModel : CyveTix.App.Controls.BaseCellModel<ProblemBrowserCell>
	{

		/// <summary>
		/// A plain field, so replacing it raises no change notification.
		/// </summary>
		public Solution BrowserItem;

		string _value;
		string _itemDescription;
		string _itemCode;

		public SolutionBrowserCellModel(Solution solution)
		{
			BrowserItem = solution;
			Value = solution.SolutionID;
			BrowserCode = solution.SolutionCode;
			BrowserDescription = solution.SolutionDescription;

		}

		/// <summary>
		/// Holds SolutionID; as with the other properties, setting the same string again raises
		/// nothing.
		/// </summary>
		public string Value
		{
			get { return _value; }
			set
			{
				if (string.Equals(_value, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_value = value;
				OnPropertyChanged();
			}
		}

		public string BrowserDescription
		{
			get { return _itemDescription; }
			set
			{
				if (string.Equals(_itemDescription, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_itemDescription = value;
				OnPropertyChanged();
			}
		}

		public string BrowserCode
		{
			get { return _itemCode; }
			set
			{
				if (string.Equals(_itemCode, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_itemCode = value;
				OnPropertyChanged();
			}
		}
	}
	}
