/*
 * View model for a captioned form field whose FieldType decides what the view shows. Text, Input
 * and EditField show an entry, Memo shows an editor, and the remaining kinds show a tappable area.
 * The constructor subscribes to the view's click and focus events. Every focus or text change
 * moves the floating caption through PlaceCaption.
 */
using System;
using System.IO;
using CyveTix.App.Constants;
using CyveTix.App.Controls.Views;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls.ViewModels
{
    /// <summary>
    /// A form field with a floating caption: typed text (one line or a memo) or a value that is
    /// chosen elsewhere (a browser, a selection or an action), which reports the tap through
    /// Tapped.
    /// </summary>
    public class EditableFieldViewModel : BaseUserControl<EditableFieldView>
    {
        public enum FieldType
        {
            Text,
            Input,
            EditField,
            Memo,
            Browser,
            BrowserField,
            Selection,
            ActionField
        }

        private readonly FieldType _type;
        private string _textValue;
        private bool _hasFocus;

        public event Action Tapped;

        public EditableFieldViewModel(FieldType type, string caption, string value, bool isMandatory = false)
        {
            _type = type;
            Caption = caption;
            _textValue = value;
            IsMandatory = isMandatory;
            IsMandatoryIconVisible = isMandatory;

            // _baseContentView comes from the base class and is cast to EditableFieldView, the
            // view this control is declared with.
            var view = (EditableFieldView)_baseContentView;
            view.ClickerClicked += () =>
            {
                // Taps are swallowed while the field is read-only, so subscribers to Tapped never
                // see them.
                if (!IsReadOnly)
                {
                    Tapped?.Invoke();
                }
            };
            view.FocusChanged += focused =>
            {
                _hasFocus = focused;
                PlaceCaption(false);
            };
            // The first placement skips animation, so a prefilled field opens with its caption
            // already up.
            PlaceCaption(true);
        }

        public string Caption { get; }

        public bool IsMandatory { get; private set; }

        public bool IsMandatoryIconVisible { get; set; }

        public Stream MandatoryIcon => SvgIconLoader.GetStream(CoreIcons.Mandatory);

        public bool IsReadOnly { get; private set; }

        public bool IsEntryVisible => _type == FieldType.Text || _type == FieldType.Input || _type == FieldType.EditField;

        public bool IsEditorVisible => _type == FieldType.Memo;

        /// <summary>
        /// True for Browser, BrowserField, Selection and ActionField, which show the tap area
        /// instead of a text box.
        /// </summary>
        public bool IsClickerVisible => !IsEntryVisible && !IsEditorVisible;

        public Keyboard KeyboardType { get; set; } = Keyboard.Default;

        public ReturnType ReturnType { get; set; } = ReturnType.Default;

        public string TextValue
        {
            get => _textValue;
            set
            {
                // Writing the same value returns early, skipping the change notification and the
                // caption move.
                if (_textValue == value)
                {
                    return;
                }

                _textValue = value;
                OnPropertyChanged();
                PlaceCaption(false);
            }
        }

        public void UpdateTextValue(string value)
        {
            TextValue = value;
        }

        public void SetReadOnly(bool readOnly)
        {
            IsReadOnly = readOnly;
            OnPropertyChanged(nameof(IsReadOnly));
        }

        public void SetAsMandatory(bool mandatory = true)
        {
            IsMandatory = mandatory;
            // Icon visibility follows the mandatory flag here, as it does in the constructor.
            IsMandatoryIconVisible = mandatory;
            OnPropertyChanged(nameof(IsMandatory));
        }

        /// <summary>
        /// The caption sits in the field while it is empty and unfocused, and above it otherwise.
        /// </summary>
        private void PlaceCaption(bool skipAnimation)
        {
            var view = (EditableFieldView)_baseContentView;
            if (_hasFocus || !string.IsNullOrEmpty(_textValue))
            {
                // IsEditorVisible is passed so the view can place the caption differently above a
                // memo.
                view.MoveCaptionUp(skipAnimation, IsEditorVisible);
            }
            else
            {
                view.MoveCaptionToCenter(skipAnimation);
            }
        }
    }
}
