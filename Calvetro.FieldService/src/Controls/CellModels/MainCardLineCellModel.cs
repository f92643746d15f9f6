/*
 * Turns one MainCardLine into the values a card cell binds to. The constructor copies the line's
 * code, id and description, colours the row from application resources by whether the line's
 * status differs from NoChange, and picks an icon stream and quantity text by the line's runtime
 * type. Hour lines show a duration. Material lines show a formatted number whose shape depends on
 * the serial-number and text flags. Each property raises its change notification only when the new
 * value differs from the stored one, so repeated assignments of the same value cause no rebinding.
 */
using CyveTix.App.Helpers;
using Calvetro.FieldService.Models;

using Xamarin.Forms;

using Stream = System.IO.Stream;

namespace Calvetro.FieldService.Controls.CellModels
{
	public class MainCardLineCellModel : CyveTix.App.Controls.BaseCellModel<Cells.MainCardLineCell, Cells.MainCardLineCell>
	{
		Color _statusColor;
		bool _hasChanged;
		System.Guid _jobDetailId;
		bool _isHourItem;
		Stream _iconImage;
		MainCardLine _line;
		string _description;
		string _itemCode;
		string _quantityLabel;

		/// <summary>
		/// Assignments that Equals finds equal to the current line keep the old reference and raise
		/// no notification.
		/// </summary>
		public Models.MainCardLine Line
		{
			get { return _line; }

			set
			{
				if (Equals(_line, value))
				{
					return;
				}

				_line = value;
				OnPropertyChanged(nameof(Line));
			}
		}

		public MainCardLineCellModel(MainCardLine line)
		{
			Line = line;
			ItemCode = line.ItemCode;
			JobDetailId = line.Id;
			Description = line.Description;
			var unit = line.ItemUnit?.Trim();
			
			// HasChanged has to be assigned before StatusColor, because the colour is chosen from
			// it; both resource keys must exist in Application.Current.Resources or the indexer
			// throws.
			HasChanged = line.Status != Status.NoChange;
			StatusColor = HasChanged ? (Color)Xamarin.Forms.Application.Current.Resources["LocalChangesColor"] : (Color)Xamarin.Forms.Application.Current.Resources["CellBackgroundColor"];
			
			// Hour lines always get a duration label; main hour lines take the Calendar icon from
			// the request icon set, and every other hour line takes the Clock icon.
			if (line is HourLine hourLine)
			{
				IsHourItem = true;
				IconImage = line.IsMainLine ? SvgIconLoader.GetStream(typeof(TorveDor.Request.Constants.RequestIcons), TorveDor.Request.Constants.RequestIcons.Calendar)
											: SvgIconLoader.GetStream(GetType(), Constants.FieldServiceIcons.Clock);
				// When ItemUnit is null the trimmed unit is null and the label ends in a single
				// trailing space after the duration.
				QuantityLabel = $"{TorveDor.Request.HourEntry.Helpers.PSAHelpers.DurationStringFromQuantity(line.Quantity)} {unit}";
			}
			else if (line is MaterialLine m)
			{
				IsHourItem = false;
				// Fraction-allowed items keep two decimals (1.5 becomes "1.50"), others none (4
				// becomes "4"); group separators follow the current culture.
				var qty = $"{line.Quantity.ToString(line.IsFractionAllowedItem ? "N2" : "N0")}";
				QuantityLabel = $"{qty} {unit}";
				
				// Serial-number and text items replace the label with the bare number, dropping
				// the unit; text items also show LongDescription instead of Description.
				if (m.IsSerialNumberItem)
				{
					IconImage = SvgIconLoader.GetStream(GetType(), Constants.FieldServiceIcons.Barcode);
					qty = line.Quantity.ToString(line.IsFractionAllowedItem ? "N2" : "N0");
					QuantityLabel = $"{qty}";
				}
				else if (m.IsTextItem)
				{
					Description = line.LongDescription;
					IconImage = SvgIconLoader.GetStream(GetType(), Constants.FieldServiceIcons.TextItem);
					qty = line.Quantity.ToString(line.IsFractionAllowedItem ? "N2" : "N0");
					QuantityLabel = $"{qty}";
				}
				else
				{
					IconImage = SvgIconLoader.GetStream(GetType(), Constants.FieldServiceIcons.Box);
				}
			}
		}

		/// <summary>
		/// Every setter below follows the same pattern: an unchanged value returns early and raises
		/// no notification.
		/// </summary>
		public Color StatusColor
		{
			get { return _statusColor; }
			set
			{
				if (_statusColor == value)
				{
					return;
				}

				_statusColor = value;
				OnPropertyChanged();
			}
		}

		public bool HasChanged
		{
			get { return _hasChanged; }
			set
			{
				if (_hasChanged == value)
				{
					return;
				}

				_hasChanged = value;
				OnPropertyChanged();
			}
		}

		public System.Guid JobDetailId
		{
			get { return _jobDetailId; }
			set
			{
				if (_jobDetailId == value)
				{
					return;
				}

				_jobDetailId = value;
				OnPropertyChanged();
			}
		}

		public bool IsHourItem
		{
			get { return _isHourItem; }
			set
			{
				if (_isHourItem == value)
				{
					return;
				}

				_isHourItem = value;
				OnPropertyChanged();
			}
		}

		public Stream IconImage
		{
			get { return _iconImage; }
			set
			{
				if (Equals(_iconImage, value))
				{
					return;
				}

				_iconImage = value;
				OnPropertyChanged();
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (string.Equals(_description, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_description = value;
				OnPropertyChanged();
			}
		}

		public string ItemCode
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

		public string QuantityLabel
		{
			get { return _quantityLabel; }
			set
			{
				if (string.Equals(_quantityLabel, value, System.StringComparison.Ordinal))
				{
					return;
				}

				_quantityLabel = value;
				OnPropertyChanged();
			}
        }
    }
}
