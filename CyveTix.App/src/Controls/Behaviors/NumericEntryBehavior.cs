/*
 * Restricts an Entry to numeric input and reports each accepted number to NumberChangedCommand. On
 * every text change it removes the locale's group separators and parses the text with the culture
 * from the ILocale service, resolved through the IoC container. Blank text is replaced with "0".
 * Text that will not parse, or that has more than two decimal places when decimals are allowed,
 * reverts to the previous text and reports the previous value. When decimals are not allowed, the
 * value is truncated and written back. The behavior copies the view's BindingContext so the
 * command can be bound.
 */
using System;
using System.Windows.Input;
using DryIoc;
using CyveTix.App.Interfaces;
using Xamarin.Forms;

namespace CyveTix.App.Controls.Behaviors
{
    public class NumericEntryBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty AcceptsDecimalSeparatorProperty =
            BindableProperty.Create( nameof( AcceptsDecimalSeparator ),
                                     typeof( bool ),
                                     typeof( NumericEntryBehavior ),
                                     false );

        public static readonly BindableProperty NumberChangedCommandProperty =
            BindableProperty.Create( nameof( NumberChangedCommand ),
                                     typeof( ICommand ),
                                     typeof( NumericEntryBehavior ) );

        private Entry _AssociatedObject;

        public Entry AssociatedObject
        {
            get => _AssociatedObject;
            private set
            {
                if (Equals(_AssociatedObject, value))return;
                _AssociatedObject = value;
                OnPropertyChanged(nameof(AssociatedObject));
            }
        }

        public bool AcceptsDecimalSeparator
        {
            get => (bool)GetValue(AcceptsDecimalSeparatorProperty);
            set
            {
                if (AcceptsDecimalSeparator == value)return;
                SetValue(AcceptsDecimalSeparatorProperty, value);
                OnPropertyChanged(nameof(AcceptsDecimalSeparator));
            }
        }

        public ICommand NumberChangedCommand
        {
            get => (ICommand)GetValue(NumberChangedCommandProperty);
            set
            {
                if (Equals(NumberChangedCommand, value))return;
                SetValue(NumberChangedCommandProperty, value);
                OnPropertyChanged(nameof(NumberChangedCommand));
            }
        }

        protected override void OnAttachedTo( Entry bindable )
        {
            base.OnAttachedTo( bindable );
            AssociatedObject = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom( Entry bindable )
        {
            base.OnDetachingFrom( bindable );
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.TextChanged -= OnEntryTextChanged;
            AssociatedObject = null;
        }

        private void OnBindingContextChanged( object sender, EventArgs e ) => OnBindingContextChanged();

        void OnEntryTextChanged( object sender, TextChangedEventArgs e )
        {
            // Writing "0" raises TextChanged again, so the command receives 0 on that nested pass
            // rather than from this call.
            if (string.IsNullOrWhiteSpace( e.NewTextValue ))
            {
                ((Entry)sender).Text = "0";
                return;
            }
            string               str    = e.NewTextValue;
            // Resolved on each change, so a locale switch takes effect on the next keystroke.
            System.Globalization.CultureInfo culture = IoC.Container.Resolve<ILocale>().GetLocale();
            // Group separators are removed first, so "1,234" parses as 1234 under a culture that
            // groups with commas; NumberStyles.Any also accepts signs, currency symbols and
            // exponents.
            if (decimal.TryParse( str.Replace( culture.NumberFormat.NumberGroupSeparator, "" ),
                                  System.Globalization.NumberStyles.Any,
                                  culture.NumberFormat,
                                  out decimal result ))
            {
                if (AcceptsDecimalSeparator)
                {
                    // At most two decimal places are kept: 12.34 gives 1234 cents, a whole number,
                    // so it stays; 12.345 gives 1234.5, which differs from its floor, so the text
                    // reverts and the old value is reported.
                    decimal numberOfCents = result * 100m;
                    if (numberOfCents != Math.Floor( numberOfCents ))
                    {
                        ((Entry)sender).Text = e.OldTextValue;
                        result               = ParseOldValue( e.OldTextValue, culture );
                    }
                }
                else
                {
                    // For example, "7.9" becomes 7 and the field shows "7"; rewriting the text
                    // raises TextChanged again with the truncated value.
                    result               = Math.Truncate( result );
                    ((Entry)sender).Text = result.ToString( culture );
                }
            }
            else
            {
                ((Entry)sender).Text = e.OldTextValue;
                result               = ParseOldValue( e.OldTextValue, culture );
            }
            // CanExecute and Execute both get the parsed decimal.
            if (NumberChangedCommand == null || !NumberChangedCommand.CanExecute( result ))return;
            NumberChangedCommand.Execute( result );
        }

        /// <summary>
        /// Returns 0 when the text is null or will not parse, because TryParse leaves the out value
        /// at zero on failure.
        /// </summary>
        private static decimal ParseOldValue( string text, System.Globalization.CultureInfo culture )
        {
            decimal.TryParse( (text ?? "").Replace( culture.NumberFormat.NumberGroupSeparator, "" ),
                              System.Globalization.NumberStyles.Any,
                              culture.NumberFormat,
                              out decimal value );
            return value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // No view is held before attach or after detach, so there is no context to copy then.
            if (AssociatedObject != null)
            {
                BindingContext = AssociatedObject.BindingContext;
            }
        }
    }
}
