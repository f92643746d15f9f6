/*
 * Serves as the view model for one collection item that also owns the view showing it. A subclass
 * sets CellType, and GetViewCell builds that view once and binds it back to the model, unless
 * SetView supplied one. Page appearance reaches the subclass through OnAppearing calling
 * OnCellAppearing, and IsEnabled changes are announced to bindings through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
	/// <summary>
	/// Same as BaseCellModel, but for collection items whose cell can be any ContentView.
	/// </summary>
	public class BaseCollectionCellModel : IPageLifeCylceEvents, INotifyPropertyChanged
	{
		private ContentView _viewCell;
		/// <summary>
		/// Read here only by GetViewCell, and only while no view exists; changing it afterwards
		/// does not affect a view that has already been built.
		/// </summary>
		protected internal Type CellType;
		private bool _isEnabled;

		public BaseCollectionCellModel()
		{
			// Sets the flag through the property. No handler can be attached yet, so the change
			// event reaches no one.
			IsEnabled = true;
		}

		public void SetView(ContentView baseViewCell)
		{
			// A view given here is returned as is: unlike a view built from CellType, its
			// BindingContext is not set to this model.
			_viewCell = baseViewCell;
		}

		/// <summary>
		/// Built from CellType on first use, which needs a public parameterless constructor; a
		/// non-ContentView type returns null and creation is tried again next call.
		/// </summary>
		public ContentView GetViewCell()
		{
			if (_viewCell == null && CellType != null)
			{
				_viewCell = Activator.CreateInstance(CellType) as ContentView;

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

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
		{
			// Only a member access such as () => IsEnabled raises an event, here named IsEnabled;
			// any other lambda body raises nothing.
			if (property.Body is System.Linq.Expressions.MemberExpression member)
			{
				OnPropertyChanged(new PropertyChangedEventArgs(member.Member.Name));
			}
		}

		#endregion
	}
}
