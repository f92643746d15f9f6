/*
 * Gives user controls a shared base. A subclass stores its view in _baseContentView, and View
 * hands it out bound to the control. Taps go through ExecuteIfNotBusy so that only one async
 * action runs at a time, and SetValue and the RaisePropertyChanged helpers announce property
 * changes to bindings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
	public class BaseUserControl : INotifyPropertyChanged
	{
		
		/// <summary>
		/// Stays null unless a subclass assigns it, in which case View also returns null.
		/// </summary>
		protected ContentView _baseContentView;

		public BaseUserControl()
		{}
        
        /// <summary>
        /// Every read rebinds the view to this control, so callers always get it bound here.
        /// </summary>
        public ContentView View
        {
            get
            {
                if (_baseContentView != null)
                    _baseContentView.BindingContext = this;
                return _baseContentView;
            }
        }

        /// <summary>
        /// Stays set for the whole time an action runs; ExecuteIfNotBusy is its only reader and
        /// writer here.
        /// </summary>
        protected bool _itemTapped;
        /// <summary>
        /// Calls made while the previous action is still being awaited are dropped.
        /// </summary>
        protected async void ExecuteIfNotBusy(Func<Task> clickAction)
        {
            // For example, two quick taps run clickAction only once, because the second call finds
            // the flag set and returns. A tap after the first action finishes runs it again.
            if (_itemTapped)
                return;

            _itemTapped = true;

            await clickAction();

            _itemTapped = false;
        }

		#region INotifyPropertyChanged Implementation

		[NonSerialized]
		private PropertyChangedEventHandler _propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add => _propertyChanged += value;
			remove => _propertyChanged -= value;
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			if (_propertyChanged == null)
				return;

			_propertyChanged(this, eventArgs);
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// Uses EqualityComparer<T>.Default, so an equal value, such as the same string, raises
			// no event and returns false. Reference types without their own Equals compare by
			// identity.
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
			return true;
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
		{
			if (property.Body is System.Linq.Expressions.MemberExpression member)
			{
				OnPropertyChanged(new PropertyChangedEventArgs(member.Member.Name));
			}
		}

		#endregion
	}
}
