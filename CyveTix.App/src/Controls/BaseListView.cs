/*
 * A list view that uses recycled cells with uneven row heights and takes its background from the
 * app's resources. A tap on a row is passed as the tapped item to the bindable ItemTappedCommand.
 * IsBackgroundTransparent switches between a transparent, separator-free look and a page-coloured
 * look with separators. ForceRedrawCell makes a cell model's view recompute its size, then raises
 * OnForceRedrawCell. The constructor and the background switch read colours from
 * Application.Current.Resources, so those keys must exist and hold Color values.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
#pragma warning disable 0618
	public class BaseListView : ListView
	{
		private bool _preventDoubleClick;
        private bool _lockScroll;

		/// <summary>
		/// List view that can take in ICommand
		/// </summary>
		public BaseListView() : base(ListViewCachingStrategy.RecycleElement)
		{
			ItemTapped += OnItemTapped;
            HasUnevenRows = true;
            BackgroundColor = (Color)Application.Current.Resources["ListBackgroundColor"];
            SeparatorVisibility = SeparatorVisibility.None;
		}
        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool LockScroll
        {
            get => _lockScroll;
            set
            {
                if (_lockScroll == value)
                    return;

                _lockScroll = value;
                OnPropertyChanged();
            }
        }
		/// <summary>
		/// The default is null, so taps do nothing until a command is bound.
		/// </summary>
		public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create("ItemTappedCommand", typeof(ICommand), typeof(BaseListView), null, BindingMode.OneWay);
		public ICommand ItemTappedCommand
		{
			get { return (ICommand)GetValue(ItemTappedCommandProperty); }
			set
			{
				if (Equals(ItemTappedCommand, value))
					return;

				SetValue(ItemTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}


		/// <summary>
		/// Defaults to true; this class stores it but nothing here reads it.
		/// </summary>
		public static readonly BindableProperty EditModeProperty = BindableProperty.Create("EditMode", typeof(bool), typeof(BaseListView), true, BindingMode.OneWay);
		public bool EditMode
        {
            get => (bool)GetValue(EditModeProperty);
            set
            {
				if (EditMode == value)
                    return;

                SetValue(EditModeProperty, value);
				OnPropertyChanged();
			}
        }

		/// <summary>
		/// Xamarin.Forms does not run the change callback for the default value. A list whose
		/// property is never changed therefore keeps the ListBackgroundColor set in the constructor
		/// rather than a transparent background.
		/// </summary>
		public static readonly BindableProperty IsBackgroundTransparentProperty = BindableProperty.Create(
			"IsBackgroundTransparent", 
			typeof(bool), 
			typeof(BaseListView), 
			true, 
			BindingMode.OneWay,
			propertyChanged: IsBackgroundTransparentPropertyChanged);

		public bool IsBackgroundTransparent
        {
            get => (bool)GetValue(IsBackgroundTransparentProperty);
            set
            {
				if (IsBackgroundTransparent == value)
                    return;

                SetValue(IsBackgroundTransparentProperty, value);
				OnPropertyChanged();
			}
        }

		private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
			// The flag is cleared as soon as Execute returns. It only turns away a tap that
			// arrives while the command is still running inside this call.
			if (_preventDoubleClick)
				return;

			_preventDoubleClick = true;

			// CanExecute and Execute both receive the tapped item.
			if (e.Item != null && ItemTappedCommand != null && ItemTappedCommand.CanExecute(e.Item))
				ItemTappedCommand.Execute(e.Item);

			_preventDoubleClick = false;
		}

		private static void IsBackgroundTransparentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BaseListView) bindable).SetTransparentBackground((bool) newValue);
        }


        private SemaphoreSlim semaphore = new SemaphoreSlim(1);

        public EventHandler OnForceRedrawCell;

        /// <summary>
        /// GetViewCell may create the view on this call; when it returns null the resize is
        /// skipped, but the event is still raised.
        /// </summary>
        public void ForceRedrawCell(BaseCellModel cell)
        {
            cell.GetViewCell()?.ForceUpdateSize();
            OnForceRedrawCell?.Invoke(this, new EventArgs());
        }

        private void SetTransparentBackground(bool transparent)
        {
            // false gives page-coloured separators and background; true hides separators and
            // clears the background.
            if (!transparent)
            {
                SeparatorColor = (Color) Application.Current.Resources["PageBackground"];
                SeparatorVisibility = SeparatorVisibility.Default;
                BackgroundColor = (Color)Application.Current.Resources["PageBackground"];
            }
            else
            {
                SeparatorVisibility = SeparatorVisibility.None;
                BackgroundColor = Color.Transparent;
            }
        }
    }
#pragma warning restore 0618
}
