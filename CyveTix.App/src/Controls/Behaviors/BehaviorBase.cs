/*
 * A generic Xamarin.Forms behavior base that remembers the element it is attached to and keeps its
 * own BindingContext mirrored from that element. Attaching stores the element, copies any existing
 * context, and subscribes to the element's context changes. Detaching unsubscribes and clears the
 * stored element, so derived behaviors get the mirrored context as long as they call these base
 * overrides.
 */
using System;
using CyveTix.App.Controls.Behaviors;
using Xamarin.Forms;

namespace CyveTix.App.Controls.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        private T _associatedObject;

        public T AssociatedObject
        {
            get => this._associatedObject;
            private set
            {
                if (Equals(this._associatedObject, value))
                {
                    return;
                }

                this._associatedObject = value;
                this.OnPropertyChanged(nameof(this.AssociatedObject));
            }
        }

        /// <summary>
        /// Forwards the element's context-change event to the parameterless override below, which
        /// copies the new context onto the behavior.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e) =>
            OnBindingContextChanged();

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            // The null check keeps a context already set on the behavior from being overwritten
            // when the element has none yet.
            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }
            
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The guard is needed because this override also runs for changes to the behavior's
            // own context, including after detach when AssociatedObject is null.
            if (AssociatedObject != null)
            {
                BindingContext = AssociatedObject.BindingContext;
            }
        }
    }
}
