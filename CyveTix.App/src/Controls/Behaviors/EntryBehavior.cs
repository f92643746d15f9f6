/*
 * An Entry behavior that forwards the entry's TextChanged and Completed events to two bindable
 * ICommand properties, passing the event args as the command parameter. Attaching stores the entry
 * and subscribes to its binding-context, text and completion events; detaching removes those same
 * three handlers and clears the stored entry. The behavior's BindingContext is copied from the
 * entry whenever the entry's context changes, so both commands can be bound to the entry's view
 * model.
 */
using CyveTix.App.Helpers;
using Xamarin.Forms;
using System;
using System.Windows.Input;

namespace CyveTix.App.Controls.Behaviors
{
    public class EntryBehavior : Behavior<Entry>
    {
        Entry _associatedObject;

        public Entry AssociatedObject
        {
            get { return _associatedObject; }
            private set
            {
                if (Equals(_associatedObject, value))
                {
                    return;
                }

                _associatedObject = value;
                OnPropertyChanged(nameof(AssociatedObject));
            }
        }

        /// <summary>
        /// Bindable so XAML can bind a view-model command; the default of null means text changes
        /// are ignored.
        /// </summary>
        public static readonly BindableProperty TextChangedCommandProperty =
            BindableProperty.Create("TextChangedCommand", typeof(ICommand), typeof(EntryBehavior), null);

        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set
            {
                // Assigning the same command again skips SetValue and the extra notification.
                if (Equals(TextChangedCommand, value))
                {
                    return;
                }

                SetValue(TextChangedCommandProperty, value);
                OnPropertyChanged(nameof(TextChangedCommand));
            }
        }

        public static readonly BindableProperty CompletedCommandProperty =
            BindableProperty.Create("CompletedCommand", typeof(ICommand), typeof(EntryBehavior), null);

        public ICommand CompletedCommand
        {
            get { return (ICommand) GetValue(CompletedCommandProperty); }
            set
            {
                if (Equals(CompletedCommand, value))
                {
                    return;
                }

                SetValue(CompletedCommandProperty, value);
                OnPropertyChanged(nameof(CompletedCommand));
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.TextChanged += OnEntryTextChanged;
            bindable.Completed += OnEntryCompleted;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.TextChanged -= OnEntryTextChanged;
            bindable.Completed -= OnEntryCompleted;
            AssociatedObject = null;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        private void OnEntryCompleted(object sender, EventArgs e)
        {
            if (CompletedCommand == null)
            {
                return;
            }

            // The EventArgs serves as both the CanExecute argument and the Execute parameter; when
            // CanExecute returns false the completion is dropped.
            if (CompletedCommand.CanExecute(e))
            {
                CompletedCommand.Execute(e);
            }
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            if (TextChangedCommand == null)
            {
                return;
            }

            // The command receives the TextChangedEventArgs, so it can read both the old and the
            // new text.
            if (TextChangedCommand.CanExecute(args))
            {
                TextChangedCommand.Execute(args);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // AssociatedObject is read without a null check, so this relies on the context
            // changing only while the behavior is attached.
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
