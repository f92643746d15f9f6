using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;

namespace Calvetro.FieldService.Controls.ViewModels
{
    /// <summary>
    /// Title bar for the connection popover: holds the title, optional subtitle and connection
    /// status, and shows either a back or a close button depending on the device idiom.
    /// </summary>
    public class ConnectionPopoverTitlebarViewModel : BaseUserControl<Views.ConnectionPopoverTitlebarView>
    {
        string title;
        string subTitle;
        bool hasSubTitle;
        ConnectionStatus status;
        bool showCloseButton;
        bool showBackButton;

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				// Ordinal comparison so only an calvetro text change raises PropertyChanged;
				// setting the same string again does nothing.
				if (string.Equals(title, value, StringComparison.Ordinal))
				{
					return;
				}

				title = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the sub title.
		/// </summary>
		/// <value>The sub title.</value>
		public string SubTitle
		{
			get
			{
				return subTitle;
			}
			set
			{
				if (string.Equals(subTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				subTitle = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Calvetro.FieldService.Controls.ViewModels.ConnectionPopoverTitlebarViewModel"/> has sub title.
		/// </summary>
		/// <value><c>true</c> if has sub title; otherwise, <c>false</c>.</value>
		public bool HasSubTitle
		{
			get
			{
				return hasSubTitle;
			}
			set
			{
				if (hasSubTitle == value)
				{
					return;
				}

				hasSubTitle = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		public ConnectionStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				if (status == value)
				{
					return;
				}

				status = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Calvetro.FieldService.Controls.ViewModels.ConnectionPopoverTitlebarViewModel"/> show close button.
		/// </summary>
		/// <value><c>true</c> if show close button; otherwise, <c>false</c>.</value>
		public bool ShowCloseButton
		{
			get
			{
				return showCloseButton;
			}
			set
			{
				if (showCloseButton == value)
				{
					return;
				}

				showCloseButton = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="T:Calvetro.FieldService.Controls.ViewModels.ConnectionPopoverTitlebarViewModel"/> show back button.
		/// </summary>
		/// <value><c>true</c> if show back button; otherwise, <c>false</c>.</value>
		public bool ShowBackButton
		{
			get
			{
				return showBackButton;
			}
			set
			{
				if (showBackButton == value)
				{
					return;
				}

				showBackButton = value;
				OnPropertyChanged();
			}
		}

        public System.IO.Stream BackIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.ChevronLeft);
        /// <summary>
        /// Raised with null event args when the close or back command runs; listeners must not
        /// expect data in the args.
        /// </summary>
        public event EventHandler CloseTapped;
        public System.IO.Stream CancelIcon => SvgIconLoader.GetStream(CyveTix.App.Constants.CoreIcons.Cancel);
        public ICommand CloseCommand { get; }

        private void HandleCloseCommand()
        {
            CloseTapped?.Invoke(this, null);
        }

        /// <summary>
        /// A null, empty or whitespace-only subtitle leaves SubTitle unset and HasSubTitle false,
        /// so the subtitle row stays hidden.
        /// </summary>
        public ConnectionPopoverTitlebarViewModel(string title, string subTitle = "")
        {
            Title = title;
            if (!string.IsNullOrWhiteSpace(subTitle))
            {
                SubTitle = subTitle;
                HasSubTitle = true;
            }
            else
            {
                HasSubTitle = false;
            }

            // CloseCommand is created once here and never reassigned, so it has no change
            // notification.
            CloseCommand = new Xamarin.Forms.Command(HandleCloseCommand);

            // Phones get a back chevron and every other idiom gets a close button; exactly one of
            // the two is true after construction.
            if (Xamarin.Forms.Device.Idiom.Equals(Xamarin.Forms.TargetIdiom.Phone))
            {
                ShowBackButton = true;
                ShowCloseButton = false;
            }
            else
            {
                ShowBackButton = false;
                ShowCloseButton = true;
            }
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        /// <param name="title">Title.</param>
        public void SetTitle(string title)
		{
			Title = title;
		}

		/// <summary>
		/// Sets the sub title.
		/// </summary>
		/// <param name="subTitle">Sub title.</param>
		public void SetSubTitle(string subTitle)
		{
			SubTitle = subTitle;
			HasSubTitle = true;
		}

		/// <summary>
		/// Sets the status.
		/// </summary>
		/// <param name="status">Status.</param>
		public void SetStatus(ConnectionStatus status)
		{
			Status = status;
		}

    }
}
