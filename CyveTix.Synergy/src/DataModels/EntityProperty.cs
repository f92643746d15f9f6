/*
 * Models a typed entity field with display metadata and change tracking. The abstract base holds
 * the metadata and declares the operations that callers can use without knowing the value type.
 * The generic subclass stores the value and a snapshot taken by SetInitialValue and
 * SetInitialBrowserValue. Reset restores that snapshot and IsDirty compares the value against it.
 * ToString builds the text shown to the user, and ToDataString builds the text sent as data, such
 * as the leading field values of a BrowserPost.
 */
using CyveTix.App.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveTix.Synergy.DataModels
{
    public abstract class EntityProperty : IEntityProperty
    {
		public string Name { get; set; }
		public string Caption { get; set; }
		public DataType DataType { get; set; }
		public string DataTypeString { get; set; }
		public string Entity { get; set; }
		public bool IsDuration { get; set; }
		public string BrowserDisplayValue { get; set; }
		public string BrowserDisplayDescription { get; set; }
		public List<SelectionValue> SelectionValues { get; set; }
		public IEntityProperty RelatedProperty { get; set; }
		public bool IsMandatoryForRejection { get; set; }
		public bool IsMandatory { get; set; }
		public bool IsReadOnly { get; set; }
		public bool HasNoRights { get; set; }
		public bool IsBrowseable { get; set; }
		public List<string> ResultColumns { get; set; }
		public List<string> LeadingFields { get; set; }
		public List<IEntityProperty> DependencyChildren { get; set; }
		public List<IEntityProperty> DependencyParents { get; set; }

		public abstract void SetInitialBrowserValue(string browserDisplayValue, string browserDisplayDescription);
		public abstract void Reset();
		public abstract void Clear();
		public abstract bool IsDirty();
		public abstract bool IsEmpty();
		public abstract string ToDataString();
		public abstract object RawValue { get; }
	}

	public class EntityProperty<T> : EntityProperty
    {
		/// <summary>
		/// Snapshot fields that only the SetInitial methods write. Reset copies them back, and
		/// IsDirty compares against _originalValue.
		/// </summary>
		private T _originalValue;
		private string _originalBrowserDisplayValue;
		private string _originalBrowserDisplayDescription;

		/// <summary>
		/// Every list except LeadingFields is created here. LeadingFields stays null until a caller
		/// assigns it.
		/// </summary>
		public EntityProperty()
		{
			SelectionValues = new List<SelectionValue>();
			ResultColumns = new List<string>();
			DependencyChildren = new List<IEntityProperty>();
			DependencyParents = new List<IEntityProperty>();
		}

		public T Value { get; set; }

		public override object RawValue
		{
			get { return Value; }
		}

		/// <summary>
		/// Sets the value and its snapshot together, so the field starts out not dirty.
		/// </summary>
		public void SetInitialValue(T value)
		{
			Value = _originalValue = value;
		}

		public override void SetInitialBrowserValue(string browserDisplayValue, string browserDisplayDescription)
		{
			BrowserDisplayValue = _originalBrowserDisplayValue = browserDisplayValue;
			BrowserDisplayDescription = _originalBrowserDisplayDescription = browserDisplayDescription;
		}

		public override void Reset()
		{
			Value = _originalValue;
			BrowserDisplayValue = _originalBrowserDisplayValue;
			BrowserDisplayDescription = _originalBrowserDisplayDescription;
		}

		/// <summary>
		/// Unlike Reset, this leaves the snapshot untouched, so a later Reset still restores the
		/// initial values.
		/// </summary>
		public override void Clear()
		{
			Value = default(T);
			BrowserDisplayValue = string.Empty;
			BrowserDisplayDescription = string.Empty;
		}

		/// <summary>
		/// Not dirty when both the value and the snapshot are null. When only the value is null,
		/// the field is dirty if the snapshot differs from default(T). Otherwise it is dirty when
		/// Value.Equals(snapshot) fails; an int? set initially to 5 and then to 7 is dirty.
		/// </summary>
		public override bool IsDirty()
		{
			return Value != null || _originalValue != null ? Value == null && !_originalValue.Equals(default(T)) || Value != null && !Value.Equals(_originalValue) : false;
		}

		/// <summary>
		/// A Double field is empty when its value is not a double, such as null. Any other type is
		/// empty when the ToString text is blank.
		/// </summary>
		public override bool IsEmpty()
		{
			if (DataType == DataType.Double)
			{
				var tempValue = Value as double?;

				return !tempValue.HasValue || !tempValue.HasValue;
			}

			return string.IsNullOrWhiteSpace(ToString());
		}

		public override string ToString()
		{
			// A browseable field shows the trimmed BrowserDisplayValue. A Guid value blanks it. A
			// non-blank description replaces it with the part before the first em dash, so "ABC —
			// Main office" shows "ABC".
			if (IsBrowseable)
			{
				var result = BrowserDisplayValue == null ? "" : BrowserDisplayValue.Trim();
				
				if(Value != null)
				    if (string.IsNullOrWhiteSpace(Value.ToString()))
					    result = Value.ToString();

				if (DataType == DataType.Guid && Value != null) result = "";

				if (!string.IsNullOrWhiteSpace(BrowserDisplayDescription))
				{
					result = BrowserDisplayDescription.Split('—')[0].Trim();
				}

				return result;
			}
			
			// The trimmed value is matched against each entry's trimmed Value. A match shows
			// "value - description", or just the value when the description is blank. With no
			// match the result is empty, except for SecurityLevel.
			if (SelectionValues.Count > 0)
			{
				if (Value != null && !string.IsNullOrWhiteSpace(Value.ToString()))
				{
					var value = Value.ToString().Trim();
					var selection = SelectionValues.FirstOrDefault(item => value.Equals(item.Value?.Trim()));

					if (selection != null)
					{
						if(!string.IsNullOrWhiteSpace(selection.Description))
							return $"{selection.Value} - {selection.Description}";
						return value;
					}

					if ("SecurityLevel".Equals(Name))
					{
						return $"{value} - {Translator.Translate("6992", "Internal")}";
					}
				}
				
				return "";
			}
			
			switch (DataType)
			{
				case DataType.Int:
					var intValue = Value as int?;

					if (intValue.HasValue && intValue.HasValue)
						return intValue.Value.ToString();

					return string.Empty;

				// The casts go through object because T is generic; they succeed only when the
				// value holds a DateTime. A non-blank related property is appended after the date.
				case DataType.Date:
					if (string.IsNullOrWhiteSpace(Value.ToString())) return "";
					if (!string.IsNullOrWhiteSpace(RelatedProperty?.ToString()))
					{
						return string.Format("{0} {1}", DateHelper.DateOnlyFromDate((DateTime) (object) Value), RelatedProperty);
					}
					return DateHelper.DateOnlyFromDate((DateTime) (object) Value);
				case DataType.Time:
					if (!string.IsNullOrWhiteSpace(Value.ToString()))
						return DateHelper.TimeOnlyFromDate((DateTime) (object) Value);
					else return "";
				
				// The related text goes before the two-decimal number, giving "X 12.50" for 12.5
				// in a dot culture. When IsDuration is set, the hours text is returned instead.
				case DataType.Double:
					var doubleValue = Value as double?;

					if (doubleValue.HasValue && doubleValue.HasValue)
					{
						var tempValue = "";
						if (doubleValue.HasValue) tempValue = doubleValue.Value.ToString("0.00");
						var relatedValue = RelatedProperty?.ToString();
						if (!string.IsNullOrWhiteSpace(relatedValue)) tempValue = relatedValue + " " + tempValue;
						if (IsDuration && Value != null)
							return NumberHelper.HoursFromDouble(doubleValue.Value);
						else return tempValue;
					}

					return string.Empty;

				case DataType.None:
				case DataType.String:
				case DataType.Bool:
				case DataType.Guid:
					return Value != null ? Value.ToString() : "";
				
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Dates and doubles get fixed formats. A Double always uses a dot, so 12.5 gives "12.5" in
		/// any device culture. Any other type falls back to its ToString value, and null gives "".
		/// </summary>
		public override string ToDataString()
		{
			if (DataType == DataType.Date)
			{
				return Value != null ? ((DateTime) (object) Value).ToString("yyy-MM-dd", CultureInfo.InvariantCulture) : "";
			}

			if (DataType == DataType.Time)
			{
				return Value != null ? ((DateTime) (object) Value).ToString("HH:mm") : "";
			}

			if (DataType == DataType.Double)
			{
				return Value != null
					? ((double) (object) Value).ToString(new NumberFormatInfo {NumberDecimalSeparator = @"."})
					: "";
			}

			return Value != null ? Value.ToString() : "";
		}
	}
}
