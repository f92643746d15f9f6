/*
 * Validates an Entry's text on every change and exposes the outcome through the bindable IsValid
 * and ValidationError properties. When attached, it subscribes to TextChanged and runs one
 * validation pass on the current text straight away, so the state is correct before the user types
 * anything. Empty text takes DefaultValue as its result. Non-empty text goes to the subclass's
 * IsValidCheck. The Validated callback fires after each pass.
 */
using Xamarin.Forms;

namespace CyveTix.App.Controls.Behaviors
{
    public abstract class BaseValidatorBehavior : BehaviorBase<Entry>
    {
        /// <summary>
        /// Invoked after every validation pass, whether or not the result changed; when null, no
        /// one is notified.
        /// </summary>
        public System.Action Validated;

        public static readonly BindableProperty ValidationErrorProperty =
            BindableProperty.Create( nameof( ValidationError ),
                                     typeof( string ),
                                     typeof( BaseValidatorBehavior ),
                                     string.Empty );

        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create( nameof( IsValid ),
                                     typeof( bool ),
                                     typeof( BaseValidatorBehavior ),
                                     true );

        private bool _DefaultValue;

        /// <summary>
        /// The result used for null or empty text: true lets an empty field count as valid, false
        /// reports it with the mandatory message.
        /// </summary>
        public bool DefaultValue
        {
            get => _DefaultValue;
            set
            {
                if (_DefaultValue == value )return;
                _DefaultValue =  value;
                OnPropertyChanged(nameof(DefaultValue));
            }
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set
            {
                if (IsValid == value)return;
                SetValue(IsValidProperty, value);
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public string ValidationError
        {
            get => (string)GetValue(ValidationErrorProperty);
            set
            {
                if (string.Equals(ValidationError, value, System.StringComparison.Ordinal))return;
                SetValue(ValidationErrorProperty, value);
                OnPropertyChanged(nameof(ValidationError));
            }
        }

        protected override void OnAttachedTo( BindableObject bindable )
        {
            var entry = bindable as Entry;
            entry.TextChanged += HandleTextChanged;
            base.OnAttachedTo( bindable );
            // Builds a change from empty to the current text so the initial value is validated at
            // once; a null Text takes the empty branch.
            HandleTextChanged( entry, new TextChangedEventArgs( string.Empty, entry.Text ) );
        }

        void HandleTextChanged( object sender, TextChangedEventArgs e )
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                IsValid = DefaultValue;
                if (!DefaultValue)
                {
                    ValidationError = Helpers.Translator.Translate("1795", "Mandatory");
                }
            }
            else
            {
                string errorMessage = string.Empty;
                IsValid = IsValidCheck(e.NewTextValue, out errorMessage);
                // A null message from a subclass is stored as an empty string.
                if (errorMessage != null)
                    ValidationError = errorMessage;
                else
                    ValidationError = string.Empty;
            }

            Validated?.Invoke();

        }

        /// <summary>
        /// Only called for non-empty text; implementations return validity and must assign the
        /// message.
        /// </summary>
        protected abstract bool IsValidCheck( string newValue, out string validationError );

        protected override void OnDetachingFrom( BindableObject bindable )
        {
          (bindable as Entry).TextChanged -= HandleTextChanged;
          base.OnDetachingFrom( bindable );
        }
    }
}
