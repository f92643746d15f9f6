/*
 * Binds a request property to editable text. Refresh copies the caption and the property's string
 * form into Text, and each change to Text is written back into the property. The property must be
 * a RequestProperty<string>, or the cast throws.
 */
using TorveDor.Request.Controls.Cells.CellViews;
using TorveDor.Request.Models;
using Xamarin.Forms;
using System;

namespace TorveDor.Request.Controls.Cells.CellModels
{
    public class TextCellModel : BaseRequestCellModel<TextCell>
    {
        public TextCellModel(IRequestProperty requestProperty, Page page = null) : base(requestProperty, page)
        {
            // Refresh runs before IsEnabled is set, and its first Text assignment writes the
            // property's ToString result back into the property.
            Refresh();
            IsEnabled = !requestProperty.HasNoRights && !requestProperty.IsReadOnly;
        }

        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }
                _text = value;
                OnPropertyChanged();
                ((RequestProperty<string>)RequestProperty).Value = _text;
            }
        }

        protected override string GetFocusFieldName()
        {
            return "DescriptionText";
        }

        public override void Refresh()
        {
            Caption = RequestProperty.Caption;
            Text = RequestProperty.ToString();
        }
    }
}
