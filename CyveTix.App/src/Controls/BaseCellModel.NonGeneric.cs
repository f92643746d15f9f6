/*
 * Keeps a list cell's enabled and busy flags, reports changes to bindings, and links the model to
 * the view cell that shows it. GetViewCell creates a cell from CellType when none is attached and
 * makes this model its BindingContext. BaseViewCell hands itself back through SetView whenever
 * this model becomes its binding context, so a cell created here and a cell reused by a list both
 * end up stored in _viewCell. Every notification helper funnels into
 * OnPropertyChanged(PropertyChangedEventArgs), and page appearing is passed on to the overridable
 * OnCellAppearing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
	public class BaseCellModel : IPageLifeCylceEvents, INotifyPropertyChanged
	{
		private bool _isDoingAction;
		private BaseViewCell _viewCell;
		/// <summary>
		/// Type that GetViewCell instantiates when no view is attached; it needs a public
		/// parameterless constructor, and a type that is not a BaseViewCell yields null.
		/// </summary>
		protected internal Type CellType;
		private bool _isEnabled;

		public bool IsDoingAction
		{
			get => _isDoingAction;
			set
			{
				// Equal values return early, so assigning the current value raises no
				// PropertyChanged.
				if (_isDoingAction == value)
					return;

				_isDoingAction = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDoingAction)));
			}
		}

		/// <summary>
		/// _isEnabled starts false, so this assignment passes the equality guard; no handler can be
		/// attached yet, so no event reaches anyone.
		/// </summary>
		public BaseCellModel()
		{
			IsEnabled = true;
		}

		public void SetView(BaseViewCell baseViewCell)
		{
			_viewCell = baseViewCell;
		}

		/// <summary>
		/// Returns the attached cell if there is one; otherwise it builds one from CellType. If
		/// CellType is null or not a BaseViewCell, it returns null and tries again on the next
		/// call.
		/// </summary>
		public BaseViewCell GetViewCell()
		{
			if (_viewCell == null && CellType != null)
			{
				// Setting BindingContext runs BaseViewCell.OnBindingContextChanged, which calls
				// SetView with this same cell.
				_viewCell = Activator.CreateInstance(CellType) as BaseViewCell;

				if (_viewCell != null)
					_viewCell.BindingContext = this;
			}

			return _viewCell;
		}

		public virtual void OnCellAppearing() { }

		public void OnAppearing()
		{
			OnCellAppearing();
		}

		public void OnDisappearing()
		{
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (_isEnabled == value)
					return;

				_isEnabled = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled)));
			}
		}

		#region INotifyPropertyChanged Implementation

		/// <summary>
		/// Keeps subscribed handlers out of any serialization of the model.
		/// </summary>
		[NonSerialized]
		private PropertyChangedEventHandler _propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add => _propertyChanged += value;
			remove => _propertyChanged -= value;
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// With no subscribers the event args are built but not used.
			if (_propertyChanged == null)
				return;

			_propertyChanged(this, eventArgs);
		}

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Only member-access lambdas such as () =&gt; IsEnabled raise the event, here with the
		/// name "IsEnabled"; any other expression body raises nothing.
		/// </summary>
		protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
		{
			if (property.Body is System.Linq.Expressions.MemberExpression member)
			{
				OnPropertyChanged(new PropertyChangedEventArgs(member.Member.Name));
			}
		}

		/// <summary>
		/// The same as OnPropertyChanged, under the names some cells use.
		/// </summary>
		protected void Update([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void InvokePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void NotifyOfPropertyChange<T>(System.Linq.Expressions.Expression<Func<T>> property)
		{
			RaisePropertyChanged(property);
		}

		/// <summary>
		/// Sets the field and raises PropertyChanged when the value differs; false when it was equal.
		/// </summary>
		protected bool SetAndRaisePropertyChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			// The default comparer treats two nulls as equal, and reference types without an
			// Equals override are compared by reference.
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			field = value;
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
			return true;
		}

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			return SetAndRaisePropertyChanged(ref field, value, propertyName);
		}

		/// <summary>
		/// As above, with the text compared the given way.
		/// </summary>
		protected bool SetAndRaisePropertyChanged(ref string field, string value, StringComparison comparison, [CallerMemberName] string propertyName = null)
		{
			// With StringComparison.OrdinalIgnoreCase, "Abc" against "abc" counts as equal: the
			// old text stays, nothing is raised and false is returned.
			if (string.Equals(field, value, comparison))
			{
				return false;
			}

			field = value;
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
			return true;
		}

		#endregion
	}
}
