/*
 * Captures a handwritten signature in a landscape-locked popup and hands it back through a
 * callback on the SignRequestParameter it was given. After each completed stroke or clear, the pad
 * is rendered to a PNG stream, and the stream is stored with the strokes on that same parameter
 * object. Done invokes the parameter's SignatureSet with a new parameter that carries those values
 * and this instance, while Cancel only closes. Initialization locks the sliding menu, watches
 * orientation and restores earlier strokes. Disappearing releases the locks and stops watching
 * orientation.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CyveTix.App.Constants;
using CyveTix.App.Controls.ViewModels;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.BaseClasses;
using CyveTix.Exceptions;
using TorveDor.Request.Constants;
using TorveDor.Request.Repositories;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using SignaturePad.Forms;
using Xamarin.Forms;
using DeviceOrientations = Plugin.DeviceOrientation.Abstractions.DeviceOrientations;

#endregion

namespace TorveDor.Request.ViewModels
{
	/// <summary>
	/// Carries a signature both ways. The caller supplies earlier Strokes and the SignatureSet
	/// callback, the view model writes the latest Image and Strokes back into it, and the callback
	/// receives a copy whose Instance points at the view model.
	/// </summary>
	public class SignRequestParameter
	{
		public IEnumerable<IEnumerable<Point>> Strokes { get; set; }

		public Stream Image;

		public EventHandler<SignRequestParameter> SignatureSet;

		public SignRequestViewModel Instance { get; internal set; }
	}

	public class SignRequestViewModel : BasePopupViewModel, ISignRequestViewModel
	{
		private IRequestRepository _requestRepository;

		private INavigationService _service;

		private bool isSaving;

		private IconLabelButtonViewModel cancelButton;

		private IconLabelButtonViewModel doneButton;

		private TitlebarViewModel titleBar;

		private SignRequestParameter parameter;

		private bool isDoneButtonEnabled;

		private SignaturePadView signatureView;

		private ICommand clearedCommand;

		private ICommand strokeCompletedCommand;

		private ICommand doneCommand;

		public SignRequestViewModel(INavigationService service, IRequestRepository requestRepository)
		{
			this._requestRepository = requestRepository;
			this._service = service;
			this.ClearedCommand = new Command(this.HandleCleared);
			this.StrokeCompletedCommand = new Command(this.HandleStrokeCompleted);
			this.DoneCommand = new Command(this.HandleDone);

			this.TitleBar = new TitlebarViewModel(Translator.Translate("40861", "Sign"), true, false);

			this.CancelButton = new IconLabelButtonViewModel(
				SvgIconLoader.GetStream(CoreIcons.Cancel),
				Translator.Translate("10221", "Cancel"),
				false,
				true
			)
			                    {
				                    Command = this.CancelCommand
			                    };

			this.DoneButton = new IconLabelButtonViewModel(
				SvgIconLoader.GetStream(CoreIcons.OK),
				Translator.Translate("1381", "Done"),
				false,
				true
			)
			                  {
				                  Command = this.DoneCommand
			                  };
		}

		protected override void OnViewIsAppearing(object sender, EventArgs e)
		{
			base.OnViewIsAppearing(sender, e);
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// Paired with the unsubscribe in OnViewIsDisappearing, so the relocking handler stops
			// once the popup is gone.
			CrossDeviceOrientation.Current.OrientationChanged += this.Current_OrientationChanged;

			this.SetSlidingMenuLocked(true);
			// Done starts disabled, even when strokes are restored below, and is enabled by the
			// next completed stroke.
			this.IsDoneButtonEnabled = false;
			this.IsLoading = false;

			// Restoring requires the pad to be assigned by this point; without earlier strokes the
			// pad starts empty.
			if (this.Parameter != null && this.SignatureView != null && this.Parameter.Strokes != null &&
				this.Parameter.Strokes.Any())
			{
				this.SignatureView.Strokes = this.Parameter.Strokes;
			}
		}

		public void SetLandScape()
		{
			CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
		}

		public bool IsSaving
		{
			get => this.isSaving;
			set
			{
				if (this.isSaving == value)
				{
					return;
				}

				this.isSaving = value;
				KiNotify();
			}
		}

		public IconLabelButtonViewModel CancelButton
		{
			get => this.cancelButton;
			set
			{
				if (Equals(this.cancelButton, value))
				{
					return;
				}

				this.cancelButton = value;
				KiNotify();
			}
		}

		public IconLabelButtonViewModel DoneButton
		{
			get => this.doneButton;
			set
			{
				if (Equals(this.doneButton, value))
				{
					return;
				}

				this.doneButton = value;
				KiNotify();
			}
		}

		public TitlebarViewModel TitleBar
		{
			get => this.titleBar;
			set
			{
				if (Equals(this.titleBar, value))
				{
					return;
				}

				this.titleBar = value;
				KiNotify();
			}
		}

		public SignRequestParameter Parameter
		{
			get => this.parameter;
			set
			{
				if (Equals(this.parameter, value))
				{
					return;
				}

				this.parameter = value;
				KiNotify();
			}
		}

		public bool IsDoneButtonEnabled
		{
			get => this.isDoneButtonEnabled;
			set
			{
				if (this.isDoneButtonEnabled == value)
				{
					return;
				}

				this.isDoneButtonEnabled = value;
				KiNotify();
			}
		}

		public string ClearText => Translator.Translate("18360", "Clear");

		public string SignHereText => Translator.Translate("40922", "Sign here");

		public SignaturePadView SignatureView
		{
			get => this.signatureView;
			set
			{
				if (Equals(this.signatureView, value))
				{
					return;
				}

				this.signatureView = value;
				KiNotify();
			}
		}

		/// <summary>
		/// Each read builds a new Command, and CancelButton keeps the one read in the constructor.
		/// </summary>
		public ICommand CancelCommand => new Command(this.HandleClose);

		/// <summary>
		/// Closing through Cancel never invokes SignatureSet.
		/// </summary>
		private void HandleClose(object obj)
		{
			this.IsSaving = false;
			this.Close(true);
		}

		public ICommand ClearedCommand
		{
			get => this.clearedCommand;
			set
			{
				if (Equals(this.clearedCommand, value))
				{
					return;
				}

				this.clearedCommand = value;
				KiNotify();
			}
		}

		public ICommand StrokeCompletedCommand
		{
			get => this.strokeCompletedCommand;
			set
			{
				if (Equals(this.strokeCompletedCommand, value))
				{
					return;
				}

				this.strokeCompletedCommand = value;
				KiNotify();
			}
		}

		public ICommand DoneCommand
		{
			get => this.doneCommand;
			set
			{
				if (Equals(this.doneCommand, value))
				{
					return;
				}

				this.doneCommand = value;
				KiNotify();
			}
		}

		private void Current_OrientationChanged(object sender, OrientationChangedEventArgs e)
		{
			// Any reported orientation other than landscape is relocked at once, so turning the
			// device does not leave the pad in portrait.
			if (e.Orientation != DeviceOrientations.Landscape)
			{
				CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
			}
		}

		private void HandleDone(object obj)
		{
			// IsSaving ignores repeated Done taps, and within this class only HandleClose clears
			// it again.
			if (this.IsSaving)
			{
				return;
			}

			this.IsSaving = true;

			// Nothing is sent when Parameter or its callback is null. The callback gets a fresh
			// parameter that reaches this view model through Instance, and this method does not
			// close the popup itself.
			this.Parameter?.SignatureSet?.Invoke(
				this,
				new SignRequestParameter
				{
					Instance = this,
					Image = this.Parameter.Image,
					Strokes = this.Parameter.Strokes
				}
			);
		}

		private async void HandleCleared()
		{
			// Done is disabled even when Parameter or SignatureView is missing.
			this.IsDoneButtonEnabled = false;

			if (this.Parameter == null || this.SignatureView == null)
			{
				return;
			}

			// Re-renders the now empty pad as black on white PNG, so Image and Strokes on the
			// parameter match what is shown.
			this.Parameter.Image = await this.SignatureView.GetImageStreamAsync(
				                         SignatureImageFormat.Png,
				                         Color.Black,
				                         Color.White,
				                         true);

			this.Parameter.Strokes = this.SignatureView?.Strokes;
		}

		private async void HandleStrokeCompleted()
		{
			// Enabled first, so the button turns on even if rendering fails below.
			this.IsDoneButtonEnabled = true;

			try
			{
				// If SignatureView is null, awaiting the null task throws. That, a null Parameter,
				// or any rendering failure is swallowed, and the previous Image and Strokes are
				// kept.
				this.Parameter.Image = await this.SignatureView?.GetImageStreamAsync(
					                       SignatureImageFormat.Png,
					                       Color.Black,
					                       Color.White,
					                       true);

				this.Parameter.Strokes = this.SignatureView?.Strokes;
			}
			catch (Exception)
			{
			}
		}


		protected override void OnViewIsDisappearing(object sender, EventArgs e)
		{
			base.OnViewIsDisappearing(sender, e);
			// Undoes the menu lock from OnInitialized and any orientation lock, then stops the
			// relocking handler.
			this.SetSlidingMenuLocked(false);

			CrossDeviceOrientation.Current.UnlockOrientation();
			CrossDeviceOrientation.Current.OrientationChanged -= this.Current_OrientationChanged;
		}
	}
}
