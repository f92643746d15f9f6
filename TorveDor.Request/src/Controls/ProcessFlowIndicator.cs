/*
 * Draws one small dot for each item of a bound collection in a horizontal row and highlights the
 * dot at the bound position. Tapping a dot moves that position. A new ItemsSource clears the row
 * and rebuilds it, while a new Position only replaces dots whose state is wrong. Each dot's
 * ClassId stores its state name so that later updates can compare against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using CyveTix.App.Controls;
using CyveTix.App.Constants;
using CarouselView.FormsPlugin.Abstractions;

namespace TorveDor.Request.Controls
{
	public class ProcessFlowIndicator : Grid
	{
		readonly StackLayout _indicators;

		public ProcessFlowIndicator()
		{
			_indicators = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };

			HorizontalOptions = LayoutOptions.CenterAndExpand;

			RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			Children.Add(_indicators);
		}

		public enum State
		{
			Selected,
			Unselected
		}

		/// <summary>
		/// Registered as the property-changing hook, so it runs before the value is stored; that is
		/// why Init receives newValue instead of reading Position.
		/// </summary>
		public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(int), typeof(ProcessFlowIndicator), 0, BindingMode.TwoWay, null, null, PositionChanging);

		public int Position
		{
			get => (int)GetValue(PositionProperty);
			set
			{
				if (Position == value)
					return;

				SetValue(PositionProperty, value);
				OnPropertyChanged();
			}
		}

		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(ProcessFlowIndicator), Enumerable.Empty<object>(), BindingMode.OneWay, null, ItemsChanged);

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set
			{
				if (Equals(ItemsSource, value))
					return;

				SetValue(ItemsSourceProperty, value);
				OnPropertyChanged();
			}
		}

		void Clear()
		{
			_indicators.Children.Clear();
		}

		/// <summary>
		/// With dots present, only mismatched ones are rebuilt: with four dots and position moving
		/// from 1 to 3, dot 1 becomes Unselected and dot 3 Selected. With no dots, one is built per
		/// item, and a position past the end selects none.
		/// </summary>
		void Init(int position)
		{
			if (_indicators.Children.Count > 0)
			{
				for (var i = 0; i < _indicators.Children.Count; i++)
				{
					if (((Image)_indicators.Children[i]).ClassId == State.Selected.ToString() && i != position)
					{
						_indicators.Children[i] = BuildImage(State.Unselected, i);
					}
					else if (((Image)_indicators.Children[i]).ClassId == State.Unselected.ToString() && i == position)
					{
						_indicators.Children[i] = BuildImage(State.Selected, i);
					}
				}
				return;
			}

			if (ItemsSource == null)
				return;

			IEnumerator enumerator = ItemsSource.GetEnumerator();

			int count = 0;
			while (enumerator.MoveNext())
			{
				var image = BuildImage(count == position ? State.Selected : State.Unselected, count);

				_indicators.Children.Add(image);

				count++;
			}
		}

		Image BuildImage(State state, int position)
		{
			var circle = new CircleImage
			{
				WidthRequest = 6,
				HeightRequest = 6,
				Margin = new Thickness(3),
				ClassId = state.ToString()
			};

			switch (state)
			{
				case State.Selected:
					circle.FillColor = CalvetroColors.CrimsonMedium;
					break;
				case State.Unselected:
					circle.FillColor = CalvetroColors.NeutralMedium;
					break;
				default: throw new Exception("Invalid state selected");
			}

			// The lambda captures this dot's index, so a tap writes it to Position, which restyles
			// the row and flows out through the two-way binding.
			var gesture = new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					Position = position;
				})
			};

			circle.GestureRecognizers.Add(gesture);

			return circle;
		}

		static void PositionChanging(object bindable, object oldValue, object newValue)
		{
			(bindable as ProcessFlowIndicator)?.Init(Convert.ToInt32(newValue));
		}

		static void ItemsChanged(object bindable, object oldValue, object newValue)
		{
			var control = bindable as ProcessFlowIndicator;
			// Clearing first sends Init down its build path. When Position exceeds GetCount, the
			// dots are built with the first one selected, but Position itself keeps its value.
			control?.Clear();

			var items = newValue as IEnumerable ?? Enumerable.Empty<object>();
			if (control?.Position <= items.GetCount())
			{
				control.Init(control.Position);
				return;
			}

			control?.Init(0);
		}
	}
}
