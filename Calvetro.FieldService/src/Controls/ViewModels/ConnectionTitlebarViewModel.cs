using System;
using System.Runtime.CompilerServices;
using CyveTix.App.Controls;
using CyveTix.App.Helpers;
using Xamarin.Forms;

namespace Calvetro.FieldService.Controls.ViewModels
{
    /// <summary>
    /// Plain title bar showing a title, an optional subtitle and connection status, with a fixed
    /// height of 64 and an optional separator.
    /// </summary>
    public class ConnectionTitlebarViewModel: BaseUserControl<Views.ConnectionTitlebarView>
    {
        #region Properties
        string title;
        string subTitle;
        bool showSubTitle;
        Thickness mainMargin;
        int controlHeight;
        ConnectionStatus status;
        bool showSepartor;
        #endregion
        #region Getters & Setters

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
		/// Gets or sets a value indicating whether this <see cref="T:Calvetro.FieldService.Controls.ViewModels.ConnectionTitlebarViewModel"/> show sub title.
		/// </summary>
		/// <value><c>true</c> if show sub title; otherwise, <c>false</c>.</value>
		public bool ShowSubTitle
		{
			get
			{
				return showSubTitle;
			}
			set
			{
				if (showSubTitle == value)
				{
					return;
				}

				showSubTitle = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the main margin.
		/// </summary>
		/// <value>The main margin.</value>
		public Thickness MainMargin
		{
			get
			{
				return mainMargin;
			}
			set
			{
				if (mainMargin == value)
				{
					return;
				}

				mainMargin = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Gets or sets the height of the control.
		/// </summary>
		/// <value>The height of the control.</value>
		public int ControlHeight
		{
			get
			{
				return controlHeight;
			}
			set
			{
				if (controlHeight == value)
				{
					return;
				}

				controlHeight = value;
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
		/// Gets or sets a value indicating whether this <see cref="T:Calvetro.FieldService.Controls.ViewModels.ConnectionTitlebarViewModel"/> show separator.
		/// </summary>
		/// <value><c>true</c> if show separator; otherwise, <c>false</c>.</value>
		public bool ShowSeparator
		{
			get
			{
				return showSepartor;
			}
			set
			{
				if (showSepartor == value)
				{
					return;
				}

				showSepartor = value;
				OnPropertyChanged();
			}
		}
		#endregion

        public ConnectionTitlebarViewModel(string title, string subTitle = "",bool showSeparator=true)
        { 
			Title = title;
			// Only empty or null is rejected here, so a whitespace subtitle still turns the
			// subtitle row on.
			if (!string.IsNullOrEmpty(subTitle))
			{
				SetSubTitle(subTitle);
			}
			// The height is 64 with or without a subtitle; SetSubTitle writes the same value.
			ControlHeight = 64;
			ShowSeparator = showSeparator;
        }

        #region API
		/// <summary>
		/// Sets the sub title.
		/// </summary>
		/// <param name="subTitle">Sub title.</param>
		public void SetSubTitle(string subTitle)
		{
			ShowSubTitle = true;
			SubTitle = subTitle;
			ControlHeight = 64;
		}

		/// <summary>
		/// Sets the status.
		/// </summary>
		/// <param name="status">Status.</param>
        public void SetStatus(ConnectionStatus status)
		{
			Status = status;
			switch (status)
			{
				case ConnectionStatus.Disconnected:
                    SetSubTitle(Translator.Translate("42072", "You don't have an internet connection"));                    
					break;
				case ConnectionStatus.Offline:
                    SetSubTitle(Translator.Translate("32198", "Local"));
					break;
				default:
					SetSubTitle(Translator.Translate("33193", "Connected"));
					break;
			}
		}
        #endregion
    }
}
