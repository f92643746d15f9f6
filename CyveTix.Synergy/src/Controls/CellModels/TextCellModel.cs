/*
 * Binds a string property to an editable text cell: each change of Text goes straight into the
 * property, and Refresh reloads the caption and text from it.
 */
using System;
using CyveTix.Synergy.Controls.Controls.CellModels;
using CyveTix.Synergy.DataModels;
using Xamarin.Forms;

namespace CyveTix.Synergy.Controls.CellModels
{
	public class TextCellModel : BaseEntityCellModel<Controls.CellViews.TextCell>
	{
		
		

		public TextCellModel(IEntityProperty property, Page page = null) : base(property, page)
		{
			
			// Refresh assigns Text, which writes the property's string form back into it, so the
			// property must be a string property for that cast.
			Refresh();
			IsEnabled = !property.HasNoRights && !property.IsReadOnly;
			
		}
		

		private string _text;
		public string Text
		{
			get => _text;
			set
			{
				if (string.Equals(_text, value, StringComparison.Ordinal))
					return;
				
				_text = value;
				OnPropertyChanged();
				((EntityProperty<string>) Property).Value = _text;
				
			}
		}
		protected override string GetFocusFieldName()
		{
			return "DescriptionText";
		}

		
		public override void Refresh()
		{
			Caption = Property.Caption;
			Text = Property.ToString();
		}
	}
}
