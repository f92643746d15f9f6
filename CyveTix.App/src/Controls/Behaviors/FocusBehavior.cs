/*
 * Forwards a view's Focused and Unfocused events to bindable commands and passes the event args as
 * the command parameter. A Xamarin.Forms behavior does not inherit its view's BindingContext, so
 * this one copies the view's BindingContext whenever it changes. That lets FocusedCommand and
 * UnfocusedCommand bind to the same view model as the view. AssociatedObject holds the view from
 * OnAttachedTo until OnDetachingFrom clears it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls.Behaviors
{
    public class FocusBehavior : Behavior<View>
    {
        public static readonly BindableProperty FocusedCommandProperty =
            BindableProperty.Create( "FocusedCommandProperty",
                                     typeof( ICommand ),
                                     typeof( FocusBehavior ) );

        public static readonly BindableProperty UnfocusedCommandProperty =
            BindableProperty.Create( "UnfocusedCommandProperty",
                                     typeof( ICommand ),
                                     typeof( FocusBehavior ) );

        private View _AssociatedObject;

        public View AssociatedObject
        {
            get => _AssociatedObject;
            private set
            {
                if (Equals(_AssociatedObject, value))return;
                _AssociatedObject = value;
                OnPropertyChanged(nameof(AssociatedObject));
            }
        }

        public ICommand FocusedCommand
        {
            get => (ICommand)GetValue(FocusedCommandProperty);
            set
            {
                if (Equals(FocusedCommand, value))return;
                SetValue(FocusedCommandProperty, value);
                OnPropertyChanged(nameof(FocusedCommand));
            }
        }

        public ICommand UnfocusedCommand
        {
            get => (ICommand)GetValue(UnfocusedCommandProperty);
            set
            {
                if (Equals(UnfocusedCommand, value))return;
                SetValue(UnfocusedCommandProperty, value);
                OnPropertyChanged(nameof(UnfocusedCommand));
            }
        }

        protected override void OnAttachedTo( View bindable )
        {
            base.OnAttachedTo( bindable );
            // Stored so OnBindingContextChanged can read the view's context later.
            AssociatedObject = bindable;
            // Hooks the view's context changes to the behavior's own OnBindingContextChanged
            // override through the bridging handler below.
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.Focused += OnFocused;
            bindable.Unfocused += OnUnfocused;
        }

        protected override void OnDetachingFrom( View bindable )
        {
            base.OnDetachingFrom( bindable );
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.Focused -= OnFocused;
            bindable.Unfocused -= OnUnfocused;
            AssociatedObject = null;
        }

        private void OnBindingContextChanged( object sender, EventArgs e ) => OnBindingContextChanged();

        void OnFocused( object sender, EventArgs e )
        {
            // Runs the command only when it is set and CanExecute returns true for the same
            // EventArgs; a null command is ignored.
            if (FocusedCommand?.CanExecute( e ) ?? false)
                FocusedCommand.Execute( e );
        }

        void OnUnfocused( object sender, EventArgs e )
        {
            if (UnfocusedCommand?.CanExecute( e ) ?? false)
                UnfocusedCommand.Execute( e );
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // After this copy, bindings declared on the behavior resolve against the view's view
            // model.
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
