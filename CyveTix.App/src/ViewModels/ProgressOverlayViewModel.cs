/*
 * A popup overlay that shows progress text and reports state changes. Assigning Parameter copies
 * its Text into Text and passes its State to OnStateChange. Two task sources let callers wait:
 * Initialized completes when OnInitialized runs, and Completed completes when Complete is called.
 * The overlay closes when CloseOverlayCommand runs, and it also closes itself if its view
 * disappears while no close is under way.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.ViewModels.BaseClasses;
using Xamarin.Forms;

namespace CyveTix.App.ViewModels
{
	public class ProgressOverlayParameter
	{
		public ProgressOverlayState State { get; set; }
		public string Text { get; set; }
	}

	public class ProgressOverlayViewModel : BasePopupViewModel, IProgressOverlayViewModel
	{
		/// <summary>
		/// Set in OnBeforeClose and cleared on appearing. It stops OnViewIsDisappearing from
		/// calling Close during a close that has already started.
		/// </summary>
		private bool _isClosing;
		private string _text;
		public string Text
		{
			get => _text;
			set
			{
				if (string.Equals(_text, value, StringComparison.Ordinal))
					return;
				_text = value;
				OnPropertyChanged(nameof(Text));
			}
		}

		public string CloseOverlayText => Translator.Translate("MF656242", "Tap anywhere to continue");
		public ICommand CloseOverlayCommand { get; }

		private Action<ProgressOverlayState> _onStateChange;
		public Action<ProgressOverlayState> OnStateChange
		{
			get => _onStateChange;
			set
			{
				if (Equals(_onStateChange, value))
					return;
				_onStateChange = value;
				OnPropertyChanged(nameof(OnStateChange));
			}
		}

		public ProgressOverlayViewModel()
		{
			CloseOverlayCommand = new Command(HandleCloseOverlayCommand);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Completes Initialized, releasing anyone awaiting it.
			_initializedSource.SetResult(true);
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			_isClosing = false;
			base.OnViewIsAppearing(sender, e);
		}

		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			// A view that disappears by some route other than Close still goes through the close
			// path.
			if (!_isClosing)
				Close(true);
		}

		protected override void OnBeforeClose()
		{
			_isClosing = true;
			base.OnBeforeClose();
		}

		public void HandleCloseOverlayCommand()
		{
			Close(true);
		}

		private ProgressOverlayParameter _progressOverlayParameter;
		public ProgressOverlayParameter Parameter
		{
			get => _progressOverlayParameter;
			set
			{
				if (Equals(_progressOverlayParameter, value))
					return;
				// The old and new values are handed to OnParameterChanged before the Parameter
				// change is announced.
				var dataValueOld = _progressOverlayParameter;
				_progressOverlayParameter = value;
				var dataValueNew = _progressOverlayParameter;
				OnParameterChanged(dataValueOld, dataValueNew);
				OnPropertyChanged(nameof(Parameter));
			}
		}

		/// <summary>
		/// Each task finishes when its source's SetResult is called, and a source is not replaced
		/// once created.
		/// </summary>
		public Task Completed => _completedSource.Task;
		public Task Initialized => _initializedSource.Task;
		private TaskCompletionSource<bool> _initializedSource = new TaskCompletionSource<bool>();
		public TaskCompletionSource<bool> _completedSource = new TaskCompletionSource<bool>();

		public void Complete()
		{
			_completedSource.SetResult(true);
		}

		private void OnParameterChanged(object oldValue, object newValue)
		{
			// A null Parameter fails this pattern match, so Text and the state callback stay as
			// they were.
			if (newValue is ProgressOverlayParameter data)
			{
				Text = data?.Text;
				if (data != null) OnStateChange?.Invoke(data.State);
			}
		}
	}
}
